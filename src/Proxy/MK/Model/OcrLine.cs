/*
 * One recognised line with text, bounds and words. Words starts empty so words can be added at
 * once, and Text is set separately rather than built from Words.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    [DebuggerDisplay("{Text}")]
    public class OcrLine
    {
        public OcrLine()
        {
            this.Words = new Collection<OcrWord>();
        }

        public string Text { get; set; }

        public OcrRectangle Location { get; set; }

        public ICollection<OcrWord> Words { get; set; }
    }
}
