/*
 * String and Finding helpers for NIP and date text and for invoice-number checks. The Finding
 * overloads change Word in place and return the same instance, so calls can be chained, e.g.
 * finding.NormalizeNip(). NormalizeNip is the shared step, and IsSameNip builds on it and then
 * also removes "PL".
 */
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;

namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    public static class Extensions
    {
        /// <summary>
        /// Matches if the value occurs in either the engine's text or the text pulled from the PDF
        /// layer.
        /// </summary>
        public static bool ContainsIgnoreCase(this OcrResult ocrResult, string value)
        {
            return ocrResult.Text.ContainsIgnoreCase(value) || ocrResult.PdfText.ContainsIgnoreCase(value);
        }

        /// <summary>
        /// Compares after removing hyphens, spaces and every upper-case "PL". Replace is
        /// case-sensitive, so "pl" stays. "PL 123-456-32-18" and "1234563218" match. A null on
        /// either side gives false, even when both are null.
        /// </summary>
        public static bool IsSameNip(this string nip1, string nip2)
        {
            if (nip1 != null)
                nip1 = nip1.NormalizeNip().Replace("PL", "");

            if (nip2 != null)
                nip2 = nip2.NormalizeNip().Replace("PL", "");

            if (nip1 == null || nip2 == null)
                return false;

            return nip1 == nip2;
        }

        public static Finding NormalizeNip(this Finding finding)
        {
            finding.Word = finding.Word.NormalizeNip();
            return finding;
        }

        /// <summary>
        /// The word must pass IsAtLeastOneDigit and differ from the entry's "NIP" value. The
        /// comparison is on raw text, so "123-456-32-18" is not rejected when the entry holds
        /// "1234563218".
        /// </summary>
        public static bool CanBeInvoiceNumber(this Finding finding, LedgerEntry ledgerEntry)
        {
            return finding.Word.IsAtLeastOneDigit()
                && finding.Word != ledgerEntry["NIP"] as string;
        }

        public static string NormalizeNip(this string word)
        {
            // Null and empty come back unchanged, so callers keep whichever they passed.
            if (string.IsNullOrEmpty(word))
            {
                return word;
            }

            word = word
                .Replace("-", "")
                .Replace(" ", "");

            return word;
        }

        public static Finding NormalizeDate(this Finding finding)
        {
            finding.Word = ParseDate(finding.Word);
            return finding;
        }

        /// <summary>
        /// Turns month names into "/MM/", e.g. "5 maja 2021" becomes "5/05/2021". Month names must
        /// have a space on both sides.
        /// </summary>
        private static string ParseDate(this string dateCandidate)
        {
            // Commas go first, so "5 maja, 2021" becomes "5 maja 2021" and the month can match;
            // for each month the full names are tried before the short form. The last two lines
            // close spaces around '-' and '.', so "12 - 05 - 2021" becomes "12-05-2021".
            return dateCandidate
                .Replace(",", "")
                .ReplaceIgnoreCase(" styczeń ", "/01/").ReplaceIgnoreCase(" stycznia ", "/01/").ReplaceIgnoreCase(" sty ", "/01/").ReplaceIgnoreCase(" january ", "/01/")
                .ReplaceIgnoreCase(" luty ", "/02/").ReplaceIgnoreCase(" lutego ", "/02/").ReplaceIgnoreCase(" lut ", "/02/").ReplaceIgnoreCase(" february ", "/02/")
                .ReplaceIgnoreCase(" marzec ", "/03/").ReplaceIgnoreCase(" marca ", "/03/").ReplaceIgnoreCase(" mar ", "/03/").ReplaceIgnoreCase(" march ", "/03/")
                .ReplaceIgnoreCase(" kwiecień ", "/04/").ReplaceIgnoreCase(" kwietnia ", "/04/").ReplaceIgnoreCase(" kwi ", "/04/").ReplaceIgnoreCase(" april ", "/04/")
                .ReplaceIgnoreCase(" maj ", "/05/")
                .ReplaceIgnoreCase(" maja ", "/05/")
                .ReplaceIgnoreCase(" may ", "/05/")
                .ReplaceIgnoreCase(" czerwiec ", "/06/").ReplaceIgnoreCase(" czerwca ", "/06/").ReplaceIgnoreCase(" cze ", "/06/").ReplaceIgnoreCase(" june ", "/06/")
                .ReplaceIgnoreCase(" lipiec ", "/07/").ReplaceIgnoreCase(" lipca ", "/07/").ReplaceIgnoreCase(" lip ", "/07/").ReplaceIgnoreCase(" july ", "/07/")
                .ReplaceIgnoreCase(" sierpień ", "/08/").ReplaceIgnoreCase(" sierpnia ", "/08/").ReplaceIgnoreCase(" sie ", "/08/").ReplaceIgnoreCase(" august ", "/08/")
                .ReplaceIgnoreCase(" wrzesień ", "/09/").ReplaceIgnoreCase(" września ", "/09/").ReplaceIgnoreCase(" wrz ", "/09/").ReplaceIgnoreCase(" september ", "/09/")
                .ReplaceIgnoreCase(" październik ", "/10/").ReplaceIgnoreCase(" października ", "/10/").ReplaceIgnoreCase(" paź ", "/10/").ReplaceIgnoreCase(" october ", "/10/")
                .ReplaceIgnoreCase(" listopad ", "/11/").ReplaceIgnoreCase(" listopada ", "/11/").ReplaceIgnoreCase(" lis ", "/11/").ReplaceIgnoreCase(" november ", "/11/")
                .ReplaceIgnoreCase(" grudzień ", "/12/").ReplaceIgnoreCase(" grudnia ", "/12/").ReplaceIgnoreCase(" gru ", "/12/").ReplaceIgnoreCase(" december ", "/12/")
                .ReplaceIgnoreCase(" -", "-").ReplaceIgnoreCase("- ", "-")
                .ReplaceIgnoreCase(" .", ".").ReplaceIgnoreCase(". ", ".")
                ;
        }
    }
}
