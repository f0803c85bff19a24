// Stand-in for IronOcr's OcrResult (commercial, not served by any registry here): the text and
// the page, paragraph, line and word boxes that tesseract reported.
using System.Drawing;

namespace IronOcr
{
    public class OcrResult
    {
        public string Text { get; internal set; }

        public Page[] Pages { get; internal set; }

        public class Page
        {
            public int Width { get; internal set; }

            public int Height { get; internal set; }

            public Paragraph[] Paragraphs { get; internal set; }
        }

        public class Paragraph
        {
            public Rectangle Location { get; internal set; }

            public Line[] Lines { get; internal set; }
        }

        public class Line
        {
            public Rectangle Location { get; internal set; }

            public string Text { get; internal set; }

            public Word[] Words { get; internal set; }
        }

        public class Word
        {
            public Rectangle Location { get; internal set; }

            public string Text { get; internal set; }
        }
    }
}
