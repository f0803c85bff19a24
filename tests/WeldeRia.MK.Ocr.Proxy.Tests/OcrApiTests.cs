/*
 * Runs OcrApi end to end on real files: drawn PNG invoices, PDFs from the Data folder beside the
 * test binaries, and a file that is no PDF. Each test gets its own temporary folder, made in the
 * constructor and deleted with its contents in Dispose, which xUnit calls after each test. Tests
 * that save pages point DataFolder inside that folder, so nothing is left behind.
 */
using System;
using System.IO;
using System.Linq;
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.MK;
using Xunit;

namespace WeldeRia.MK.Ocr.Proxy.Tests
{
    public class OcrApiTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps folders of parallel or earlier runs apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ocr-tests-" + Guid.NewGuid());

        public OcrApiTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        internal static string Data(string name)
        {
            // The PDFs are looked up under the build output, so they must be copied to its Data
            // folder.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        [Fact]
        public void LoginIsRefusedWithoutLicence()
        {
            var api = new OcrApi();

            // Both a key pair split by ';' and a single key are expected to be refused.
            Assert.False(api.Login("user", "ocr-key;pdf-key"));
            Assert.False(api.Login("user", "one-key"));
        }

        [Fact]
        public void RecognizesDrawnInvoiceImage()
        {
            var file = Path.Combine(this.folder, "invoice.png");
            InvoiceImage.Draw(file, InvoiceImage.Purchase);

            // The own NIP is given with dashes and matches the buyer's line, so the entry is
            // expected as a purchase (SPRZEDAZ 0) and NIP holds the seller's number as digits
            // only.
            var entry = Assert.Single(new OcrApi().Recognize(file, "951-000-12-33", null));

            Assert.Equal("FV/12/2023", entry["NUMER_DOK"]);
            Assert.Equal("5260001246", entry["NIP"]);
            Assert.Equal("2023-03-15", entry["DATA"]);
            // The single 23% row is expected under NETTO22 and VAT22.
            Assert.Equal(100.00m, entry["NETTO22"]);
            Assert.Equal(23.00m, entry["VAT22"]);
            Assert.Equal(123.00m, entry["BRUTTO"]);
            Assert.Equal(0, entry["SPRZEDAZ"]);
            // The own NIP is found, so no note is expected; with no DataFolder set, no UID is
            // expected either.
            Assert.Null(entry["NOTATKI"]);
            Assert.Null(entry["UID"]);
        }

        [Fact]
        public void NotesMissingOwnNip()
        {
            var file = Path.Combine(this.folder, "invoice.png");
            InvoiceImage.Draw(file, InvoiceImage.Purchase);

            // An own NIP that is not on the invoice must give the note "Brak NIP" rather than an
            // error.
            var entry = Assert.Single(new OcrApi().Recognize(file, "734-567-89-10", null));

            Assert.Equal("Brak NIP", entry["NOTATKI"]);
        }

        [Fact]
        public void ReadsTextLayerOfPdf()
        {
            // The text is invisible on the page, so only the PDF's text layer holds it.
            var entry = Assert.Single(new OcrApi().Recognize(Data("text-layer.pdf"), "951-000-12-33", null));

            Assert.Equal("PDF/7/2023", entry["NUMER_DOK"]);
            Assert.Equal("2023-05-10", entry["DATA"]);
        }

        [Fact]
        public void SplitsPdfPerPageAndSavesEachPage()
        {
            var api = new OcrApi { DataFolder = Path.Combine(this.folder, "data") };
            api.Options.PageHandling = PageHandling.OneDocumentPerPage;

            // With one document per page, the two-page PDF must give two entries, in page order.
            var entries = api.Recognize(Data("two-pages.pdf"), "951-000-12-33", null);

            Assert.Equal(new[] { "FV/1/2023", "FV/2/2023" }, entries.Select(o => o["NUMER_DOK"]));
            Assert.Equal(123.00m, entries[0]["BRUTTO"]);
            Assert.Equal(246.00m, entries[1]["BRUTTO"]);
            Assert.NotNull(entries[0]["UID"]);
            // Both pages of one source are expected to share one UID.
            Assert.Equal(entries[0]["UID"], entries[1]["UID"]);
            // The name joins the invoice number with '/' turned into '_', the UID and the source
            // file's name: FV/1/2023 gives FV_1_2023-<UID>-two-pages.pdf.
            Assert.Equal($"FV_1_2023-{entries[0]["UID"]}-two-pages.pdf", entries[0]["FILENAME"]);
            var saved = Directory.GetFiles(api.DataFolder).Select(Path.GetFileName).OrderBy(o => o);
            // Each saved file must match one entry's FILENAME, and no other file may be in the
            // folder.
            Assert.Equal(entries.Select(o => (string)o["FILENAME"]).OrderBy(o => o), saved);
        }

        [Fact]
        public void SavesEveryPageWhenNumbersRepeat()
        {
            var file = Path.Combine(this.folder, "same.pdf");
            // Giving the second page the first page's number makes both pages carry the same
            // number.
            File.WriteAllText(file, File.ReadAllText(Data("two-pages.pdf")).Replace("FV/2/2023", "FV/1/2023"));
            var api = new OcrApi { DataFolder = Path.Combine(this.folder, "data") };
            api.Options.PageHandling = PageHandling.OneDocumentPerPage;

            var entries = api.Recognize(file, "951-000-12-33", null);

            Assert.Equal(2, Directory.GetFiles(api.DataFolder).Length);
            // Even with equal numbers, each page must be saved under a name of its own.
            Assert.NotEqual(entries[0]["FILENAME"], entries[1]["FILENAME"]);
        }

        [Fact]
        public void KeepsPdfWholeWithOneDocument()
        {
            var api = new OcrApi { DataFolder = Path.Combine(this.folder, "data") };
            api.Options.PageHandling = PageHandling.OneDocument;

            // With OneDocument, the whole two-page PDF must give one entry.
            var entry = Assert.Single(api.Recognize(Data("two-pages.pdf"), "951-000-12-33", null));

            Assert.Null(entry["FILENAME"]);
            // Nothing is saved, and the data folder is not even created.
            Assert.False(Directory.Exists(api.DataFolder));
        }

        [Fact]
        public void RejectsFileThatIsNoPdf()
        {
            var file = Path.Combine(this.folder, "broken.pdf");
            File.WriteAllText(file, "no pdf here");
            var api = new OcrApi();

            // A file with no PDF inside must raise OcrException rather than some other exception.
            Assert.Throws<OcrException>(() => api.Recognize(file, "951-000-12-33", null));
            // Compress is expected to be true on a new OcrApi, even after a failed Recognize.
            Assert.True(api.Options.Compress);
        }
    }
}
