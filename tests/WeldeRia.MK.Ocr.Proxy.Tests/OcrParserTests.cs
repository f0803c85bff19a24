/*
 * Feeds hand-placed OcrResults from Layout to OcrParser and checks the ledger fields it fills,
 * with OwnNip as the company's own number. The cases cover VAT rate rows, falling back to totals,
 * amounts in words, currency, payment form, telling sale from purchase by position, known
 * companies, and FindingResolver's rules for setting amounts.
 */
using System.Collections.Generic;
using WeldeRia.MK.Ocr.Proxy.MK;
using WeldeRia.MK.Ocr.Proxy.MK.Model;
using Xunit;

namespace WeldeRia.MK.Ocr.Proxy.Tests
{
    public class OcrParserTests
    {
        /// <summary>
        /// The same number as "951-000-12-33" in the text lines, as digits only; it stands as buyer
        /// for a purchase and as seller for a sale.
        /// </summary>
        private const string OwnNip = "9510001233";

        private static Generic.Model.LedgerEntry Parse(MK.Model.OcrResult ocrResult)
        {
            return new OcrParser().Parse(ocrResult, OwnNip);
        }

        [Fact]
        public void ReadsRateRows()
        {
            // Rows at 23%, 8% and "zw": BRUTTO is expected as the sum of the rows' gross amounts,
            // 123 + 54 + 30 = 207.
            var entry = Parse(Layout.Lines(
                "Faktura VAT nr FV/3/2023",
                "NIP: 951-000-12-33",
                "23% 100,00 23,00 123,00",
                "8% 50,00 4,00 54,00",
                "30,00 zw - 30,00"));

            // The 23% row is expected under NETTO22 and VAT22, the 8% row under NETTO07 and VAT07.
            Assert.Equal(100.00m, entry["NETTO22"]);
            Assert.Equal(23.00m, entry["VAT22"]);
            Assert.Equal(50.00m, entry["NETTO07"]);
            Assert.Equal(4.00m, entry["VAT07"]);
            Assert.Equal(30.00m, entry["NETTOZWOL"]);
            Assert.Equal(207.00m, entry["BRUTTO"]);
        }

        [Theory]
        [InlineData("Razem 100,00 23,00 123,00", "Netto", 100.00, 23.00, 123.00)]
        [InlineData("Do zapłaty: 123,00", "Wartość towarów 100,00", 100.00, 23.00, 123.00)]
        [InlineData("Suma 54,00", "Netto 50,00", 50.00, 4.00, 54.00)]
        public void FallsBackToTotals(string totals, string other, decimal netto, decimal vat, decimal brutto)
        {
            // With no rate rows, the totals and the other line must give the split; the rate
            // follows from the numbers, 23 on 100 being 23% and 4 on 50 being 8%.
            var entry = Parse(Layout.Lines("Faktura VAT nr FV/4/2023", "NIP: 951-000-12-33", other, totals));

            // A net of 100 selects the 22 fields, any other net the 07 fields.
            Assert.Equal(netto, entry[netto == 100.00m ? "NETTO22" : "NETTO07"]);
            Assert.Equal(vat, entry[netto == 100.00m ? "VAT22" : "VAT07"]);
            Assert.Equal(brutto, entry["BRUTTO"]);
        }

        [Fact]
        public void KeepsOtherRatesWhenOneRowDoesNotAddUp()
        {
            // In the 23% row 100 + 20 is 120, not 130, so that row is expected to be dropped while
            // the 8% row stays, and BRUTTO is only its 54.
            var entry = Parse(Layout.Lines("Faktura VAT nr FV/5/2023", "NIP: 951-000-12-33", "23% 100,00 20,00 130,00", "8% 50,00 4,00 54,00"));

            Assert.Null(entry["NETTO22"]);
            Assert.Equal(50.00m, entry["NETTO07"]);
            Assert.Equal(54.00m, entry["BRUTTO"]);
        }

        [Fact]
        public void BooksFuelInTheEightPercentPeriodAtEightPercent()
        {
            // A fuel gross of 108,00 dated in the 8% period is expected to split as 108 / 1.08 =
            // 100 net and 8 VAT; the first NIP is the one the known-companies test also uses.
            var entry = Parse(Layout.Lines("NIP: 774-000-14-54", "NIP: 951-000-12-33", "Data wystawienia: 2022-06-15", "Paliwo 108,00"));

            Assert.Equal(100.00m, entry["NETTO07"]);
            Assert.Equal(8.00m, entry["VAT07"]);
        }

        [Fact]
        public void ReadsAmountInWords()
        {
            // The amount in words with 45/100 for the grosze is expected as 123.45.
            var entry = Parse(Layout.Lines("NIP: 951-000-12-33", "Do zapłaty: sto dwadzieścia trzy PLN 45/100"));

            Assert.Equal(123.45m, entry["BRUTTO"]);
        }

        [Theory]
        [InlineData("Do zapłaty: 123,00 EUR", "EUR")]
        [InlineData("Total: $99.00", "USD")]
        [InlineData("Do zapłaty: 123,00 PLN", null)]
        public void ReadsCurrency(string line, string currency)
        {
            // A foreign code or the '$' sign fills WALUTA; PLN is expected to leave it null.
            var entry = Parse(Layout.Lines("NIP: 951-000-12-33", line));

            Assert.Equal(currency, entry["WALUTA"]);
        }

        [Theory]
        [InlineData("Forma płatności: przelew", "przelew")]
        [InlineData("Sposób zapłaty: gotówka", "gotówka")]
        [InlineData("Forma płatności: za pobraniem", "za pobraniem")]
        public void ReadsPaymentForm(string line, string form)
        {
            // The form is the text after the caption, kept whole when it has more than one word.
            var entry = Parse(Layout.Lines("NIP: 951-000-12-33", line));

            Assert.Equal(form, entry["FORMA_P"]);
        }

        [Theory]
        [InlineData("951-000-12-33", "526-000-12-46", 1)]
        [InlineData("526-000-12-46", "951-000-12-33", 0)]
        public void TellsSaleFromPurchaseByLayout(string sellerNip, string buyerNip, int sale)
        {
            // Two columns, with the seller caption at x 100 and the buyer at x 900: a NIP belongs
            // to the caption above it. Own NIP under the seller gives SPRZEDAZ 1; either way NIP
            // holds the other party's number as digits.
            var entry = Parse(Layout.Page(
                (100, 100, "Sprzedawca:"),
                (900, 100, "Nabywca:"),
                (100, 150, "Alfa Sp. z o.o."),
                (900, 150, "Beta Sp. z o.o."),
                (100, 200, "NIP: " + sellerNip),
                (900, 200, "NIP: " + buyerNip)));

            Assert.Equal(sale, entry["SPRZEDAZ"]);
            Assert.Equal("5260001246", entry["NIP"]);
        }

        [Fact]
        public void TellsSaleFromPurchaseInStackedLayout()
        {
            // Blocks stacked with the buyer first; own NIP under the seller caption must still
            // mean a sale, and the "Nr VAT" line must count as the other party's number.
            var entry = Parse(Layout.Lines("Nabywca:", "Beta Sp. z o.o.", "Nr VAT: 526-000-12-46", "Sprzedawca:", "Alfa Sp. z o.o.", "NIP: 951-000-12-33"));

            Assert.Equal(1, entry["SPRZEDAZ"]);
        }

        [Fact]
        public void ReadsCustomerBlockBelowItsCaption()
        {
            // The customer block in the right column is expected to map, line by line below its
            // caption, to NAZWA_PEL, ADRES, KOD with MIASTO, and KRAJ.
            var entry = Parse(Layout.Page(
                (100, 100, "Sprzedawca:"),
                (100, 150, "Alfa Sp. z o.o."),
                (100, 200, "NIP: 951-000-12-33"),
                (900, 100, "Nabywca:"),
                (900, 150, "Jan Kowalski"),
                (900, 200, "ul. Polna 7"),
                (900, 250, "00-950 Warszawa"),
                (900, 300, "Polska")));

            Assert.Equal(1, entry["SPRZEDAZ"]);
            Assert.Equal("Jan Kowalski", entry["NAZWA_PEL"]);
            Assert.Equal("ul. Polna 7", entry["ADRES"]);
            // The postcode line splits into the code and the city.
            Assert.Equal("00-950", entry["KOD"]);
            Assert.Equal("Warszawa", entry["MIASTO"]);
            Assert.Equal("Polska", entry["KRAJ"]);
        }

        [Fact]
        public void KnowsWellKnownCompanies()
        {
            // One seller is known by its NIP and is expected as a purchase with the gross 123 in
            // WARTOSC_Z; the other is known by a phrase in the text and gets a short name in
            // NAZWA_SKR.
            var byNip = Parse(Layout.Lines("NIP: 774-000-14-54", "NIP: 951-000-12-33", "Razem 100,00 23,00 123,00"));
            var byText = Parse(Layout.Lines("Dziękujemy za Twoje zakupy na Zalando!", "NIP: 951-000-12-33"));

            Assert.Equal(0, byNip["SPRZEDAZ"]);
            Assert.Equal(123.00m, byNip["WARTOSC_Z"]);
            Assert.Equal("ZALANDO", byText["NAZWA_SKR"]);
            Assert.Equal(0, byText["SPRZEDAZ"]);
        }

        [Fact]
        public void ResolvesAmountsFromWordsAndEmptyLists()
        {
            var entry = new Generic.Model.LedgerEntry();
            // The resolver writes each accepted value straight into entry.
            var resolver = new FindingResolver(entry);

            // An empty list of findings is refused and sets nothing.
            Assert.False(resolver.Resolve("BRUTTO", new List<Finding>()));
            Assert.True(resolver.Resolve("WARTOSC_Z", 50m));
            // A finding's text "100,00" is accepted for BRUTTO.
            Assert.True(resolver.Resolve("BRUTTO", new List<Finding> { new Finding("100,00", FindMethod.ByKey) }));
            // WARTOSC_Z already holds 50, so 250 is refused and the first value stays.
            Assert.False(resolver.Resolve("WARTOSC_Z", 250m));
            Assert.Equal(50m, entry["WARTOSC_Z"]);
        }
    }
}
