/*
 * Builds recognition results by hand, so parser tests can place each line at exact coordinates
 * without an OCR engine. Page turns each line into one paragraph with one line and its words;
 * Lines stacks plain strings 50 units apart at a fixed left margin and passes them to Page.
 */
using System.Linq;
using WeldeRia.MK.Ocr.Proxy.MK.Model;

namespace WeldeRia.MK.Ocr.Proxy.Tests
{
    /// <summary>
    /// Builds the OcrResult an engine would give for lines placed on a 1654 x 2339 page: one
    /// paragraph a line, words 18 units a character wide and 30 high.
    /// </summary>
    internal static class Layout
    {
        internal static OcrResult Page(params (int X, int Y, string Text)[] lines)
        {
            var page = new OcrPage { Location = new OcrRectangle(0, 0, 1654, 2339) };
            foreach (var (x, y, text) in lines)
            {
                var line = new OcrLine { Text = text, Location = new OcrRectangle(x, y, text.Length * 18, 30) };
                var position = 0;
                foreach (var word in text.Split(' ').Where(o => o.Length > 0))
                {
                    // Searching from the current position finds a word's real start even when
                    // spaces repeat: in "23%   100,00" the word "100,00" is found at index 6, so
                    // its box starts at x + 108.
                    position = text.IndexOf(word, position);
                    line.Words.Add(new OcrWord { Text = word, Location = new OcrRectangle(x + position * 18, y, word.Length * 18, 30) });
                    // Moving past the word keeps a repeated word from matching its earlier copy in
                    // the line.
                    position += word.Length;
                }

                var paragraph = new OcrParagraph { Location = line.Location };
                paragraph.Lines.Add(line);
                page.Paragraphs.Add(paragraph);
            }

            // page.Text is read only after every paragraph has been added, so it covers all the
            // lines.
            var result = new OcrResult { Text = page.Text, PdfText = "" };
            result.Pages.Add(page);
            return result;
        }

        internal static OcrResult Lines(params string[] lines)
        {
            // Line i goes to (100, 100 + 50 * i): the third line sits at y = 200, leaving 20 units
            // between boxes 30 high.
            return Page(lines.Select((o, i) => (100, 100 + 50 * i, o)).ToArray());
        }
    }
}
