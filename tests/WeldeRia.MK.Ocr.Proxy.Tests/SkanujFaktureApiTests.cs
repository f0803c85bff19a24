/*
 * Tests the skanujfakture client against a local HTTP service on port 18092 whose account holds
 * one company NIP: a refused login, an unknown NIP, uploads before a payment plan, and recognition
 * with diagnostics logging. Each test gets a fresh service from the constructor, and Dispose stops
 * it and deletes the log file.
 */
using System;
using System.IO;
using System.Net;
using StandIn.Services;
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.skanujfakture.pl;
using Xunit;

namespace WeldeRia.MK.Ocr.Proxy.Tests
{
    public class SkanujFaktureApiTests : IDisposable
    {
        /// <summary>
        /// Read by the last test after it turns diagnostics on, and deleted in Dispose so that no
        /// test sees a log left by an earlier one.
        /// </summary>
        private const string LogFile = @"C:\MK\Raporty\OCR-API.log";

        private readonly SkanujFaktureService service = new SkanujFaktureService("http://127.0.0.1:18092/", "biuro", "tajne", "9510001233");
        private readonly SkanujFaktureApi api = new SkanujFaktureApi();

        public SkanujFaktureApiTests()
        {
            this.service.Start();
        }

        public void Dispose()
        {
            this.service.Dispose();
            File.Delete(LogFile);
        }

        [Fact]
        public void LoginWithWrongPasswordThrows()
        {
            // Unlike the Scanye client, a wrong password surfaces as a WebException instead of a
            // false result.
            Assert.Throws<WebException>(() => this.api.Login("biuro", "inne"));
        }

        [Fact]
        public void NamesNipTheAccountLacks()
        {
            this.api.Login("biuro", "tajne");

            var error = Assert.Throws<OcrException>(() => this.api.Recognize(OcrApiTests.Data("skanujfakture-document.json"), "7345678910", null));
            // The error must name the NIP that the account lacks.
            Assert.Contains("7345678910", error.Message);
        }

        [Fact]
        public void RefusesUploadWithoutPaymentPlan()
        {
            this.api.Login("biuro", "tajne");

            // This is the NIP the service holds, so only the missing payment plan causes the
            // refusal.
            Assert.Throws<PaymentRequiredException>(() => this.api.Recognize(OcrApiTests.Data("skanujfakture-document.json"), "9510001233", null));
        }

        [Fact]
        public void RecognizesDocumentAndLogsCalls()
        {
            this.service.AddPaymentPlan();
            this.api.Options.Diagnostics = true;
            this.api.Login("biuro", "tajne");

            var entry = Assert.Single(this.api.Recognize(OcrApiTests.Data("skanujfakture-document.json"), "9510001233", null));

            Assert.Equal("FZ/8/2023", entry["NUMER_DOK"]);
            Assert.Equal("2023-07-03", entry["DATA"]);
            Assert.Equal("2023-07-01", entry["DATA_ZDAR"]);
            Assert.Equal("5260001246", entry["NIP"]);
            Assert.Equal(100.00m, entry["NETTO22"]);
            Assert.Equal(23.00m, entry["VAT22"]);
            Assert.Equal(50.00m, entry["NETTO7"]);
            Assert.Equal(4.00m, entry["VAT7"]);
            Assert.Equal(10.00m, entry["NETTO0"]);
            Assert.Equal(false, entry["SPRZEDAZ"]);
            Assert.Equal("Hurtownia Alfa Sp. z o.o.", entry["NAZWA_PEL"]);
            Assert.Equal("Długa 5/3", entry["ADRES"]);
            Assert.Equal("Warszawa", entry["MIASTO"]);
            Assert.Equal("00-001", entry["KOD"]);
            // The log must record the upload as "-> " followed by its method and path.
            Assert.Contains("-> POST /companies/1/documents", File.ReadAllText(LogFile));
        }
    }
}
