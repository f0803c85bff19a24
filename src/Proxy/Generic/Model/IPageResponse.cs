/*
 * One page of results, with total count, page count and page index.
 */
namespace WeldeRia.MK.Ocr.Proxy.Generic.Model
{
    public interface IPageResponse<out T>
    {
        int Count { get; }
        int Pages { get; }
        int Page { get; }
        T[] List { get; }
    }
}
