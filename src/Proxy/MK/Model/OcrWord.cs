/*
 * One recognised word with its text and bounding rectangle.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    using System.Diagnostics;
    
    [DebuggerDisplay("{Text}")]
    public class OcrWord
    {
        public OcrRectangle Location { get; set; }

        public string Text { get; set; }
    }
}
