/*
 * Picks a value for ledger fields from OCR candidate findings and writes it into the single ledger
 * entry given to the constructor. Per-key rules in the list overload rescore, filter or rewrite
 * the candidates, then the top word is passed to the value overload. The value overload checks
 * WARTOSC_Z against twice BRUTTO, strips line breaks from strings and stores any non-null value.
 * Resolving BRUTTO also pairs amounts that differ by a 23%, 8% or 5% rate to derive a net/VAT
 * split and stores extra fields. Rules read fields stored earlier (BRUTTO, NUMER_DOK, TYP_FAKT),
 * so the order in which callers resolve keys changes the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeldeRia.MK.Ocr.Proxy.Generic;
using WeldeRia.MK.Ocr.Proxy.Generic.Model;
using WeldeRia.MK.Ocr.Proxy.MK.Model;

namespace WeldeRia.MK.Ocr.Proxy.MK
{
    public class FindingResolver
    {
        /// <summary>
        /// Every Resolve overload reads earlier fields from this entry and stores new ones into it.
        /// </summary>
        private readonly Generic.Model.LedgerEntry ledgerEntry;

        public FindingResolver(Generic.Model.LedgerEntry ledgerEntry)
        {
            this.ledgerEntry = ledgerEntry;
        }

        /// <summary>
        /// Returns the first finding's word as listed, with no rescoring, or null for an empty
        /// list.
        /// </summary>
        public string Resolve(IList<Finding> findings)
        {
            return findings.FirstOrDefault()?.Word;
        }

        /// <summary>
        /// Returns false and stores nothing when value is null or fails the WARTOSC_Z check. When
        /// BRUTTO is non-zero, a WARTOSC_Z value must be a boxed decimal, because it is cast.
        /// </summary>
        public bool Resolve(string key, Object value)
        {
            switch (key)
            {
                case "WARTOSC_Z":
                    {
                        // BRUTTO is a decimal once the parser has set it, or the word a finding
                        // list stored; missing counts as 0.
                        var brutto = ledgerEntry["BRUTTO"] as decimal? ?? OcrParser.ParseDecimal(ledgerEntry["BRUTTO"] as string);
                        if (brutto != 0)
                        {
                            // With BRUTTO 100, a value of 250 exceeds 200 and is rejected; a value
                            // of 0 or 180 is stored.
                            if (((decimal)value) != 0 && ((decimal)value) > brutto * 2) { return false; }
                        }
                    }
                    break;
            }

            if (value != null)
            {
                if (value is string)
                {
                    // A word split across lines is joined, so "FV\r\n12" becomes "FV12".
                    value = ((string)value).Replace("\r", "").Replace("\n", "");
                }

                this.ledgerEntry[key] = value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when a non-null word was stored for this list. Score changes and word
        /// rewrites are made on the caller's Finding objects and stay after the call. Reordering
        /// builds a new local list, so the caller's list keeps its order.
        /// </summary>
        public bool Resolve(string key, IList<Finding> findings)
        {
            switch (key)
            {
                case "DATA":
                case "DATA_ZDAR":
                    {
                        foreach (var item in findings)
                        {
                            // A date candidate that equals the stored document number is penalised
                            // by 50 so that a different word sorts first.
                            if (item.Word == ledgerEntry["NUMER_DOK"] as string)
                            {
                                item.Score -= 50;
                            }
                        }
                        findings = findings.OrderByDescending(o => o.Score).ToList();
                    }
                    break;

                case "WARTOSC_Z":
                    {
                        var brutto = OcrParser.ParseDecimal(this.ledgerEntry["BRUTTO"] as string);
                        if (brutto != 0)
                        {
                            // With BRUTTO 100, candidates 150 and 0 are kept and 250 is dropped.
                            // This path reads BRUTTO only as a string.
                            findings = findings.Where(o =>
                            {
                                var amount = OcrParser.ParseDecimal(o.Word);
                                return amount == 0 || amount < brutto * 2;
                            }).ToList();
                        }
                    }
                    break;

                case "BRUTTO":
                    {
                        decimal? tax = null;
                        decimal? net = null;
                        decimal? vat = null;

                        // Caps the pairing loop at five matches.
                        var round = 5;

                        while (true)
                        {
                            // The best finding is picked again each round, because a match lowers
                            // a score and can change which finding ranks first.
                            var best = findings.OrderByDescending(o => o.Score).FirstOrDefault();
                            var taxRates = new decimal[] { 0.23m, 0.08m, 0.05m };

                            if (best == null || round <= 0)
                            {
                                break;
                            }

                            var matched = false;

                            foreach (var other in findings)
                            {
                                if (other != best)
                                {
                                    foreach (var t in taxRates)
                                    {
                                        // Treats best as the net amount. For example, best 100.00
                                        // and other 123.00 at 0.23: 100 × 1.23 = 123.00, which
                                        // gives net 100, VAT 23 and rate 0.23.
                                        if (Math.Abs(Math.Round(OcrParser.ParseDecimal(best.Word) * (1 + t), 2) - OcrParser.ParseDecimal(other.Word)) <= 0.01m)
                                        {
                                            net = Math.Round(OcrParser.ParseDecimal(best.Word), 2);
                                            vat = Math.Round(OcrParser.ParseDecimal(other.Word), 2) - Math.Round(OcrParser.ParseDecimal(best.Word), 2);
                                            tax = t;
                                            // Lowering the net amount's score lets the gross
                                            // amount rise toward the top, which becomes the BRUTTO
                                            // value.
                                            best.Score -= 15;
                                            round -= 1;

                                            matched = true;
                                            break;
                                        }

                                        // The reverse case: other is the net amount and best is
                                        // the gross, so the other finding loses the 15 points.
                                        if (Math.Abs(Math.Round(OcrParser.ParseDecimal(other.Word) * (1 + t), 2) - OcrParser.ParseDecimal(best.Word)) <= 0.01m)
                                        {
                                            net = Math.Round(OcrParser.ParseDecimal(other.Word), 2);
                                            vat = Math.Round(OcrParser.ParseDecimal(best.Word), 2) - Math.Round(OcrParser.ParseDecimal(other.Word), 2);
                                            tax = t;
                                            other.Score -= 15;
                                            round -= 1;

                                            matched = true;
                                            break;
                                        }
                                    }
                                }

                                if (matched)
                                {
                                    break;
                                }
                            }

                            if (!matched)
                            {
                                break;
                            }
                        }

                        findings = findings.OrderByDescending(o => o.Score).ToList();

                        // Net and VAT come from the last match found in the loop.
                        if (net.HasValue && vat.HasValue)
                        {
                            // Only the 23% and 8% rates map to fields here; a 5% match stores no
                            // split.
                            switch (tax)
                            {
                                case 0.23m:
                                    {
                                        this.Resolve("NETTO22", net);
                                        this.Resolve("VAT22", vat);
                                    }
                                    break;

                                case 0.08m:
                                    {
                                        this.Resolve("NETTO07", net);
                                        this.Resolve("VAT07", vat);
                                    }
                                    break;
                            }
                        }
                        else if (findings.Any())
                        {
                            var best = findings.OrderByDescending(o => o.Score).FirstOrDefault();

                            // For TYP_FAKT "6", the rounded amount is stored even when it is zero.
                            // Otherwise, only a non-zero amount is stored, together with REJESTR
                            // "0".
                            if ((ledgerEntry["TYP_FAKT"] as string) == "6")
                            {
                                this.Resolve("NETTO_NP", Math.Round(OcrParser.ParseDecimal(best.Word), 2));
                            }
                            else if (OcrParser.ParseDecimal(best.Word) != 0m)
                            {
                                this.Resolve("NETTO_NP", OcrParser.ParseDecimal(best.Word));
                                this.Resolve("REJESTR", "0");
                            }
                        }
                    }
                    break;

                case "NIP":
                    {
                        var match = new System.Text.RegularExpressions.Regex(@"^\d{10}$");
                        // Drops ten-digit words that Validators.IsValidNIP rejects. Words of any
                        // other shape, such as those with a country prefix, stay.
                        findings = findings.Where(o => (match.IsMatch(o.Word) == false) || Validators.IsValidNIP(o.Word)).OrderByDescending(o => o.Score).ToList();
                    }
                    break;

                case "NUMER_DOK":
                    {
                        // Rewrites each candidate number in place: "nr " and "ref " prefixes are
                        // cut off, KRS-prefixed words and words with line breaks lose score, and
                        // words containing "/" gain 5.
                        foreach (var item in findings)
                        {
                            if (item.Word.StartsWith("nr "))
                            {
                                item.Word = item.Word.Substring(3);
                            }
                            if (item.Word.StartsWith("ref "))
                            {
                                item.Word = item.Word.Substring(4);
                            }
                            if (item.Word.StartsWith("KRS "))
                            {
                                item.Score -= 50;
                            }
                            if (item.Word.Contains("/"))
                            {
                                item.Score += 5;
                            }
                            if (item.Word.Contains("\r"))
                            {
                                item.Score -= 25;
                            }
                            if (item.Word.Contains("\n"))
                            {
                                item.Score -= 25;
                            }
                            if (System.Text.RegularExpressions.Regex.Match(item.Word, @"^\d\d-\d\d\d$").Success)
                            {
                                // A word shaped like "12-345" gets a fixed score of -100, whatever
                                // it scored before.
                                item.Score = -100;
                            }
                        }

                        findings = findings.OrderByDescending(o => o.Score).ToList();
                    }
                    break;

                case "FORMA_P":
                    {
                        foreach (var item in findings)
                        {
                            // The "gotówka" test is case-sensitive, while the "Termin" test
                            // ignores case.
                            if (item.Word.Contains("gotówka"))
                            {
                                item.Score += 25;
                            }
                            if (item.Word.ContainsIgnoreCase("Termin"))
                            {
                                item.Score -= 25;
                            }
                        }
                        findings = findings.OrderByDescending(o => o.Score).ToList();
                    }
                    break;
            }

            {
                // For keys without a rule above, this is the first word in the order passed, not
                // the highest-scored one.
                var word = findings.FirstOrDefault()?.Word;

                if (word != null)
                {
                    switch (key)
                    {
                        case "WALUTA":
                            {
                                if (word == "PLN")
                                {
                                    // A PLN currency stores nothing, yet the method still returns
                                    // true, so the params overload does not try further lists.
                                    word = null;
                                }

                                this.Resolve(key, word);
                                return true;
                            }

                        case "NIP":
                            {
                                var countries = new string[] { "PL", "DE", "ES", "IE" };

                                // "PL 1234567890" stores NIP_KOD "PL" and then NIP "1234567890".
                                foreach (var country in countries)
                                {
                                    if (word.StartsWith(country))
                                    {
                                        word = word.Substring(country.Length).Trim();
                                        this.Resolve("NIP_KOD", country);
                                    }
                                }

                                return this.Resolve(key, word);
                            }

                        default:
                            {
                                return this.Resolve(key, word);
                            }
                    }
                }

                return false;

            }
        }

        /// <summary>
        /// Tries each list in turn and stops at the first one that stores a value. For example, an
        /// empty first list falls through to the second.
        /// </summary>
        public bool Resolve(string key, params IList<Finding>[] findingsArray)
        {
            foreach (var findings in findingsArray)
            {
                if (this.Resolve(key, findings))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
