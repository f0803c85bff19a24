/*
 * Tests the Scanye client against a local HTTP service on port 18091: login, refusal of uploads
 * before a subscription, mapping a recognized invoice into a keyed entry, listing invoices chosen
 * in the web app, and rejecting a non-invoice file. xUnit creates a new instance for each test, so
 * the constructor starts a fresh service for every test and Dispose stops it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using StandIn.Services;
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.Scanye;
using Xunit;

namespace WeldeRia.MK.Ocr.Proxy.Tests
{
    public class ScanyeApiTests : IDisposable
    {
        private readonly ScanyeService service = new ScanyeService("http://127.0.0.1:18091/", "biuro", "tajne");
        private readonly ScanyeApi api = new ScanyeApi();

        public ScanyeApiTests()
        {
            this.service.Start();
        }

        public void Dispose()
        {
            this.service.Dispose();
        }

        [Fact]
        public void LogsInWithAccountPasswordOnly()
        {
            Assert.False(this.api.Login("biuro", "inne"));
            Assert.True(this.api.Login("biuro", "tajne"));
            // An empty account name throws, whereas a wrong password only returns false.
            Assert.Throws<ArgumentNullException>(() => this.api.Login("", "tajne"));
        }

        [Fact]
        public void RefusesUploadWithoutSubscription()
        {
            this.api.Login("biuro", "tajne");

            // No Subscribe call comes first, so the service refuses the upload even after a
            // successful login.
            Assert.Throws<PaymentRequiredException>(() => this.api.Recognize(OcrApiTests.Data("scanye-invoice.json"), "951-000-12-33", null));
        }

        [Fact]
        public void RecognizesInvoice()
        {
            // Must come before Recognize, or the upload is refused as in the previous test.
            this.service.Subscribe();
            this.api.Login("biuro", "tajne");
            // The accounting program runs under the Polish culture, whose decimal separator is a comma.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");

            var entry = Assert.Single(this.api.Recognize(OcrApiTests.Data("scanye-invoice.json"), "951-000-12-33", null));
            // Restored right after recognition so the assertions and later tests run under the
            // original culture.
            Thread.CurrentThread.CurrentCulture = culture;

            Assert.Equal("FS/15/2023", entry["NUMER_DOK"]);
            Assert.Equal("2023-06-01", entry["DATA"]);
            Assert.Equal("2023-06-02", entry["DATA_OTRZ"]);
            Assert.Equal("2023-05-31", entry["DATA_ZDAR"]);
            Assert.Equal("5260001246", entry["NIP"]);
            Assert.Equal("EUR", entry["WALUTA"]);
            Assert.Equal(100.00m, entry["NETTO22"]);
            Assert.Equal(23.00m, entry["VAT22"]);
            Assert.Equal(50.00m, entry["NETTO7"]);
            Assert.Equal(4.00m, entry["VAT7"]);
            Assert.Equal(30.00m, entry["NETTOZWOL"]);
            Assert.Equal(20.00m, entry["NETTO_NP"]);
            // Flags come back as the strings "1" and "0", whereas the skanujfakture client returns
            // a bool for SPRZEDAZ.
            Assert.Equal("1", entry["SPRZEDAZ"]);
            Assert.Equal("FP", entry["OZN_VAT"]);
            Assert.Equal("1", entry["GTU_12"]);
            Assert.Equal("0", entry["GTU_01"]);
            Assert.Equal("1", entry["TP"]);
        }

        [Fact]
        public void IntegrationReturnsInvoicesChosenInWebApp()
        {
            // A GUID in the name keeps each run's folder apart from others in the temp directory.
            var folder = Path.Combine(Path.GetTempPath(), "scanye-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var invoice = File.ReadAllText(OcrApiTests.Data("scanye-invoice.json"));
            File.WriteAllText(Path.Combine(folder, "1.json"), invoice);
            // The second copy differs only in its number, so the assertion below can tell the two
            // entries apart.
            File.WriteAllText(Path.Combine(folder, "2.json"), invoice.Replace("FS/15/2023", "FS/16/2023"));
            StandIn.Browser.Browser.Register();
            // Port 18093 keeps this service clear of the one the constructor already started on
            // 18091, and the folder supplies the invoices it serves.
            using (var holding = new ScanyeService("http://127.0.0.1:18093/", "biuro", "tajne", folder))
            {
                holding.Start();
                var api = new Holding();
                api.Login("biuro", "tajne");

#pragma warning disable 612
                var entries = api.Integration();
#pragma warning restore 612

                // Checked as an ordered sequence, so FS/15/2023 must come before FS/16/2023.
                Assert.Equal(new[] { "FS/15/2023", "FS/16/2023" }, entries.Select(o => o["NUMER_DOK"]));
            }

            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The client pointed at the stand-in that holds two invoices.
        /// </summary>
        private class Holding : ScanyeApi
        {
            /// <summary>
            /// Both addresses point at port 18093 so that login and integration reach the second
            /// service.
            /// </summary>
            public override string Url => "http://127.0.0.1:18093";

            protected override string Web => "http://127.0.0.1:18093";
        }

        [Fact]
        public void ReportsFileThatIsNoInvoice()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "no invoice");
            this.service.Subscribe();
            this.api.Login("biuro", "tajne");
            try
            {
                Assert.Throws<OcrException>(() => this.api.Recognize(file, "951-000-12-33", null));
            }
            finally
            {
                // Deleted in finally so the temp file is removed even when the assertion fails.
                File.Delete(file);
            }
        }
    }
}
