/*
 * One recognised page with its paragraphs and bounds, and Text built from the paragraphs.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Text;

    [DebuggerDisplay("{Text}")]
    public class OcrPage
    {
        public OcrPage()
        {
            this.Paragraphs = new Collection<OcrParagraph>();
        }

        public string Text
        {
            get
            {
                // Rebuilt on every read. Each paragraph text already ends in a line break, so
                // AppendLine leaves a blank line between paragraphs: lines "a" and "b" give
                // "a\nb\n\n".
                var sb = new StringBuilder();
                foreach (var paragraph in this.Paragraphs)
                {
                    sb.AppendLine(paragraph.Text);
                }
                return sb.ToString();
            }
        }

        public ICollection<OcrParagraph> Paragraphs { get; set; }

        public OcrRectangle Location { get; set; }
    }
}
