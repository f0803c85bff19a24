// Stand-in for IronOcr's IronTesseract (commercial, not served by any registry here): reads each
// input with Debian's tesseract (TSV output); a PDF is first rendered to images with pdftoppm.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using IronPdf;

namespace IronOcr
{
    /// <summary>
    /// Unlike IronOcr, which bundles its own engine, this stub needs the tesseract and pdftoppm
    /// programs installed. It also ignores the ReadBarCodes and RenderSearchablePdfsAndHocr
    /// settings, which IronOcr acts on.
    /// </summary>
    public class IronTesseract
    {
        public OcrLanguage Language { get; set; }

        public TesseractConfiguration Configuration { get; set; } = new TesseractConfiguration();

        public OcrResult Read(OcrInput input)
        {
            return Command.InFolder(folder =>
            {
                var images = new List<string>();
                for (var i = 0; i < input.Documents.Count; i++)
                {
                    var file = Path.Combine(folder, $"input{i}");
                    File.WriteAllBytes(file, input.Documents[i].Key);
                    if (input.Documents[i].Value)
                    {
                        Command.Run("pdftoppm", $"-r 300 -png {Command.Quote(file)} {Command.Quote(file + "-page")}");
                        images.AddRange(Directory.GetFiles(folder, $"input{i}-page*.png").OrderBy(o => o));
                    }
                    else
                    {
                        images.Add(file);
                    }
                }

                var pages = images.Select(this.ReadPage).ToArray();
                var text = new StringBuilder();
                foreach (var paragraph in pages.SelectMany(o => o.Paragraphs))
                {
                    foreach (var line in paragraph.Lines)
                    {
                        text.Append(line.Text).Append('\n');
                    }

                    text.Append('\n');
                }

                return new OcrResult { Text = text.ToString(), Pages = pages };
            });
        }

        /// <summary>
        /// One image through tesseract; its TSV rows are levels 1 page, 2 block, 3 paragraph,
        /// 4 line and 5 word, each with its box.
        /// </summary>
        private OcrResult.Page ReadPage(string image)
        {
            // Any language other than PolishBest is read as English in this stub.
            var language = this.Language == OcrLanguage.PolishBest ? "pol" : "eng";
            var arguments = $"{Command.Quote(image)} stdout -l {language} --psm {(int)this.Configuration.PageSegmentationMode} --oem {(int)this.Configuration.EngineMode}";
            if (!string.IsNullOrEmpty(this.Configuration.BlackListCharacters))
            {
                arguments += " -c " + Command.Quote("tessedit_char_blacklist=" + this.Configuration.BlackListCharacters);
            }

            var rows = Command.Run("tesseract", arguments + " tsv")
                .Split('\n')
                .Skip(1)
                .Select(o => o.TrimEnd('\r').Split('\t'))
                .Where(o => o.Length >= 12)
                .ToList();

            var page = new OcrResult.Page();
            var paragraphs = new List<KeyValuePair<OcrResult.Paragraph, List<OcrResult.Line>>>();
            var words = new List<OcrResult.Word>();
            foreach (var row in rows)
            {
                var box = new Rectangle(int.Parse(row[6]), int.Parse(row[7]), int.Parse(row[8]), int.Parse(row[9]));
                switch (row[0])
                {
                    case "1":
                        page.Width = box.Width;
                        page.Height = box.Height;
                        break;
                    case "3":
                        paragraphs.Add(new KeyValuePair<OcrResult.Paragraph, List<OcrResult.Line>>(new OcrResult.Paragraph { Location = box }, new List<OcrResult.Line>()));
                        break;
                    case "4":
                        words = new List<OcrResult.Word>();
                        paragraphs.Last().Value.Add(new OcrResult.Line { Location = box, Words = new OcrResult.Word[0] });
                        break;
                    case "5":
                        if (!string.IsNullOrWhiteSpace(row[11]))
                        {
                            words.Add(new OcrResult.Word { Location = box, Text = row[11] });
                            var line = paragraphs.Last().Value.Last();
                            line.Words = words.ToArray();
                            line.Text = string.Join(" ", words.Select(o => o.Text));
                        }

                        break;
                }
            }

            foreach (var paragraph in paragraphs)
            {
                paragraph.Key.Lines = paragraph.Value.Where(o => o.Words.Length > 0).ToArray();
            }

            page.Paragraphs = paragraphs.Select(o => o.Key).Where(o => o.Lines.Length > 0).ToArray();
            return page;
        }
    }
}
