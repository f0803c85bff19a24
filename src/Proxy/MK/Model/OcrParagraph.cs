/*
 * One recognised paragraph with its lines and bounds, and Text built from the lines.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Text;

    [DebuggerDisplay("{Text}")]
    public class OcrParagraph
    {
        public OcrParagraph()
        {
            this.Lines = new Collection<OcrLine>();
        }

        public string Text
        {
            get
            {
                // Built anew on each read, with each line's text followed by a line break. With no
                // lines the result is empty, and changing Lines changes the next result.
                var sb = new StringBuilder();
                foreach (var line in this.Lines)
                {
                    sb.AppendLine(line.Text);
                }
                return sb.ToString();
            }
        }

        public ICollection<OcrLine> Lines { get; set; }

        public OcrRectangle Location { get; set; }
    }
}
