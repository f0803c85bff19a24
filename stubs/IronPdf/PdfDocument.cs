// Stand-in for IronPdf's PdfDocument (commercial, not served by any registry here): opens,
// splits and reads a PDF through Debian's poppler-utils (pdfinfo, pdfseparate, pdftotext,
// pdfimages).
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace IronPdf
{
    public class PdfDocument : System.IDisposable
    {
        /// <summary>
        /// Opens the PDF at path; an IOException when the file is no readable PDF. The passwords
        /// and the change tracking flag are not used.
        /// </summary>
        public PdfDocument(string path, string password, string ownerPassword, bool trackChanges)
            : this(File.ReadAllBytes(path))
        {
        }

        private PdfDocument(byte[] binaryData)
        {
            this.BinaryData = binaryData;
            var info = this.WithFile((folder, file) => Command.Run("pdfinfo", Command.Quote(file)));
            this.PageCount = int.Parse(Regex.Match(info, @"^Pages:\s*(\d+)", RegexOptions.Multiline).Groups[1].Value);
        }

        public byte[] BinaryData { get; }

        public int PageCount { get; }

        /// <summary>
        /// A new document holding the page at the zero-based index.
        /// </summary>
        public PdfDocument CopyPage(int index)
        {
            return new PdfDocument(this.WithFile((folder, file) =>
            {
                var page = Path.Combine(folder, "page.pdf");
                Command.Run("pdfseparate", $"-f {index + 1} -l {index + 1} {Command.Quote(file)} {Command.Quote(page)}");
                return File.ReadAllBytes(page);
            }));
        }

        public string ExtractAllText()
        {
            return this.WithFile((folder, file) => Command.Run("pdftotext", $"-enc UTF-8 {Command.Quote(file)} -"));
        }

        public List<Image> ExtractAllImages()
        {
            return this.WithFile((folder, file) =>
            {
                Command.Run("pdfimages", $"-png {Command.Quote(file)} {Command.Quote(Path.Combine(folder, "image"))}");
                return Directory.GetFiles(folder, "image-*.png").OrderBy(o => o)
                    .Select(o => (Image)new Bitmap(new MemoryStream(File.ReadAllBytes(o))))
                    .ToList();
            });
        }

        /// <summary>
        /// The document is held as managed bytes and each tool runs in a folder of its own, so
        /// there is nothing more to release.
        /// </summary>
        public void Dispose()
        {
        }

        internal static PdfDocument FromFile(string path)
        {
            return new PdfDocument(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Writes the document to a temporary folder for the tools, and removes it after.
        /// </summary>
        private T WithFile<T>(System.Func<string, string, T> action)
        {
            return Command.InFolder(folder =>
            {
                var file = Path.Combine(folder, "document.pdf");
                File.WriteAllBytes(file, this.BinaryData);
                return action(folder, file);
            });
        }
    }
}
