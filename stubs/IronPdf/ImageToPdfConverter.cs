// Stand-in for IronPdf's image conversion (commercial, not served by any registry here): turns an
// image into a PDF with Debian's img2pdf, one page per frame.
using System.IO;

namespace IronPdf
{
    public enum ImageBehavior
    {
        MultiFrame
    }

    public static class ImageToPdfConverter
    {
        public static PdfDocument ImageToPdf(string imageFileName, ImageBehavior behavior, bool option)
        {
            return Command.InFolder(folder =>
            {
                var pdf = Path.Combine(folder, "image.pdf");
                Command.Run("img2pdf", $"{Command.Quote(imageFileName)} -o {Command.Quote(pdf)}");
                return PdfDocument.FromFile(pdf);
            });
        }
    }
}
