/*
 * The area a search covers relative to a starting point.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK
{
    public enum SearchDirection
    {
        Any,
        Below
    }
}
