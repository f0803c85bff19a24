using System.IO;
using WeldeRia.MK.Ocr.Proxy.MK;
using Xunit;

namespace WeldeRia.MK.Ocr.Proxy.Tests
{
    public class OcrApiTests
    {
        [Fact]
        public void RecognizesDrawnInvoiceImage()
        {
            var file = Path.Combine(Path.GetTempPath(), "invoice-" + System.Guid.NewGuid() + ".png");
            InvoiceImage.Draw(file, InvoiceImage.Purchase);
            try
            {
                var entries = new OcrApi().Recognize(file, "951-000-12-33", null);

                var entry = Assert.Single(entries);
                System.Console.WriteLine(entry);
                Assert.Equal("FV/12/2023", entry["NUMER_DOK"]);
                Assert.Equal("5260001246", entry["NIP"]);
                Assert.Equal("2023-03-15", entry["DATA"]);
                Assert.Equal(100.00m, entry["NETTO22"]);
                Assert.Equal(23.00m, entry["VAT22"]);
                Assert.Equal(123.00m, entry["BRUTTO"]);
                Assert.Null(entry["NOTATKI"]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
