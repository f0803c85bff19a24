/*
 * Tests three small helpers on their own: a ledger entry written to text and read back through
 * Document, the NIP check extension, and paging a list through PageQuery and PageResponse. None of
 * the tests touches files or recognition.
 */
using System.Linq;
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;
using WeldeRia.MK.Ocr.Proxy.MK;
using Xunit;

namespace WeldeRia.MK.Ocr.Proxy.Tests
{
    public class GenericTests
    {
        [Fact]
        public void ReadsLedgerEntryTextBack()
        {
            var entry = new LedgerEntry();
            // The padded value is expected back trimmed, so the text round trip must drop
            // surrounding spaces.
            entry["NUMER_DOK"] = " FV/1/2023 ";
            entry["BRUTTO"] = 123.45m;
            // The value holds '=', and reading it back must still give the whole value.
            entry["OPIS"] = "a=b";
            // A null value is expected to be left out of the text: four values are set, but
            // FieldCount is 3.
            entry["NIP"] = null;

            var text = entry.ToString();
            var read = new Document(text);

            Assert.StartsWith("[Dokument]", text);
            Assert.Equal(3, read.FieldCount);
            Assert.Equal("FV/1/2023", read["NUMER_DOK"]);
            // The decimal comes back as the text "123.45", with a dot as the separator.
            Assert.Equal("123.45", read["BRUTTO"]);
            Assert.Equal("a=b", read["OPIS"]);
        }

        [Theory]
        [InlineData("5260001246", true)]
        [InlineData("5260001247", false)]
        [InlineData("526000124", false)]
        public void ChecksNip(string nip, bool valid)
        {
            Assert.Equal(valid, nip.IsValidNIP());
        }

        [Fact]
        public void PagesResponse()
        {
            // Page 3 of size 10 over 25 items: 25 / 10 rounds up to 3 pages, and page 3 skips 20
            // items, which leaves 21 to 25.
            var page = new PageResponse<int>(new PageQuery(3, 10), Enumerable.Range(1, 25).ToList());

            Assert.Equal(25, page.Count);
            Assert.Equal(3, page.Pages);
            Assert.Equal(3, page.Page);
            Assert.Equal(new[] { 21, 22, 23, 24, 25 }, page.List);
        }
    }
}
