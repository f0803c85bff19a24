/*
 * Renders test invoices as PNG files, so the OcrApi tests can run recognition on a known image.
 * Draw paints each (X, Y, Text) line at its pixel position on a blank page, and Purchase is the
 * line set those tests pass to it.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace WeldeRia.MK.Ocr.Proxy.Tests
{
    /// <summary>
    /// Draws a scanned invoice: black text on a white A4 page at 200 dpi.
    /// </summary>
    internal static class InvoiceImage
    {
        /// <summary>
        /// Lines are drawn in the order given, each with its top-left corner at (X, Y) in pixels.
        /// </summary>
        internal static void Draw(string path, params (int X, int Y, string Text)[] lines)
        {
            // 1654 x 2339 pixels is A4 at 200 dpi: 8.27 in x 200 gives about 1654, and 11.69 in x
            // 200 gives about 2339; Layout uses the same page size.
            using (var bitmap = new Bitmap(1654, 2339))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font("DejaVu Sans", 30, GraphicsUnit.Pixel))
            {
                // A new bitmap starts out transparent, so the page is cleared to white before any
                // text goes on it.
                graphics.Clear(Color.White);
                foreach (var line in lines)
                {
                    graphics.DrawString(line.Text, font, Brushes.Black, line.X, line.Y);
                }

                // PNG is lossless, so the recognizer sees exactly the pixels that were drawn.
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>
        /// A purchase: the seller on the left, the buyer (our company, 951-000-12-33) on the
        /// right, one 23% row.
        /// </summary>
        internal static readonly (int X, int Y, string Text)[] Purchase =
        {
            (100, 100, "Faktura VAT nr FV/12/2023"),
            (100, 160, "Data wystawienia: 2023-03-15"),
            (100, 210, "Data sprzedaży: 2023-03-14"),
            (100, 350, "Sprzedawca:"),
            (900, 350, "Nabywca:"),
            (100, 400, "Hurtownia Alfa Sp. z o.o."),
            (900, 400, "Beta Sp. z o.o."),
            (100, 450, "ul. Długa 5"),
            (900, 450, "ul. Krótka 7"),
            (100, 500, "00-001 Warszawa"),
            (900, 500, "30-002 Kraków"),
            (100, 550, "NIP: 526-000-12-46"),
            (900, 550, "NIP: 951-000-12-33"),
            (100, 750, "Stawka VAT   Netto   VAT   Brutto"),
            (100, 800, "23%   100,00   23,00   123,00"),
            (100, 900, "Razem do zapłaty: 123,00 PLN"),
            (100, 950, "Forma płatności: przelew"),
        };
    }
}
