/*
 * Items that carry a rectangle marking their recognized position.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    public interface IHasCoordinates
    {
        OcrRectangle Location { get; }
    }
}
