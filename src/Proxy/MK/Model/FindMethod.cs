/*
 * The ways a search can locate a recognized item.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    public enum FindMethod
    {
        ByKey,
        ByPattern,
        ByLocation,
        ByText
    }
}
