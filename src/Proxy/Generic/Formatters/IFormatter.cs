/*
 * Contracts for turning an object into a query string, with an optional typed variant.
 */
namespace WeldeRia.MK.Ocr.Proxy.Generic.Formatters
{
    public interface IFormatter
    {
        string ToQuery(object subject);
    }

    public interface IFormatter<in T> : IFormatter
    {
        string ToQuery(T subject);
    }
}
