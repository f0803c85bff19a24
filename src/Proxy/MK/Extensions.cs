/*
 * Pulls candidate values out of an OcrResult by running regular expressions over both its PdfText
 * and its Text. Plain pattern searches run each pattern twice: once on PdfText, anchored to line
 * starts with multiline matching, and once unanchored on Text. Key/value searches first join
 * description and value qualifiers into combined regexes with BuildPatterns, then return the first
 * capture group. Location searches are handed to Context<OcrRectangle>, and FindValueByKey merges
 * the key results with the location results, dropping repeats by word and method. The date
 * variants adjust Score by parseability and current year, and small helpers convert images to JPEG
 * bytes, clone lists and collapse character runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WeldeRia.MK.Ocr.Proxy.MK.Model;

namespace WeldeRia.MK.Ocr.Proxy.MK
{
    public static class Extensions
    {
        /// <summary>
        /// Wraps the result in a new Context and passes the strings straight to its FindByLocation.
        /// FindKeyValue uses it to attach a rectangle to each value captured from PdfText.
        /// </summary>
        public static Context<OcrRectangle> FindRectangle(this OcrResult ocrResult, IList<string> qualifiers)
        {
            return new Context<OcrRectangle>(ocrResult).FindByLocation(qualifiers);
        }

        /// <summary>
        ///     Finds OCR result that match location expression between description and value
        /// </summary>
        /// <param name="ocrResult">OCR result</param>
        /// <param name="descriptionQualifiers">
        ///     List of regex expressions that should match some text before value.
        ///     Example: FindByLocation(ocrResult, new [] {@"1. FA-Indx/nom [^%*]*", @"your decision:[^%]*"}, valueQualifiers);
        /// </param>
        /// <param name="valueQualifiers">
        ///     List of regex expressions that should match value, just after description.
        ///     Example: FindByLocation(ocrResult, descriptionQualifiers, new [] {@"\d{2}-\d{3}", @"\d{2}:\d{3}", @"\d{4}/\d{3}"});
        /// </param>
        /// <returns>List of candidates that match location expression.</returns>
        public static IList<Finding> FindByLocation(this OcrResult ocrResult, IList<string> descriptionQualifiers, IList<string> valueQualifiers)
        {
            // Each string becomes a Qualifier. Each location match is then rebuilt as a Finding
            // tagged ByLocation, which keeps the match's word, location and score modifier.
            return new Context<OcrRectangle>(ocrResult).FindByLocation(descriptionQualifiers.Select(o => new Qualifier(o)).ToList(), valueQualifiers.Select(o => new Qualifier(o)).ToList()).Select(o => new Finding(o.Word, o.Location, FindMethod.ByLocation, o.ScoreModifier)).ToList();
        }

        /// <summary>
        /// These overloads differ from the one above only in which side still has to be wrapped
        /// from strings into Qualifier objects.
        /// </summary>
        public static IList<Finding> FindByLocation(this OcrResult ocrResult, IList<string> descriptionQualifiers, IList<Qualifier> valueQualifiers)
        {
            return new Context<OcrRectangle>(ocrResult).FindByLocation(descriptionQualifiers.Select(o => new Qualifier(o)).ToList(), valueQualifiers).Select(o => new Finding(o.Word, o.Location, FindMethod.ByLocation, o.ScoreModifier)).ToList();
        }

        public static IList<Finding> FindByLocation(this OcrResult ocrResult, IList<Qualifier> descriptionQualifiers, IList<Qualifier> valueQualifiers)
        {
            return new Context<OcrRectangle>(ocrResult).FindByLocation(descriptionQualifiers, valueQualifiers).Select(o => new Finding(o.Word, o.Location, FindMethod.ByLocation, o.ScoreModifier)).ToList();
        }

        /// <summary>
        ///     Find OCR result by patterns.
        /// </summary>
        /// <param name="ocrResult">OCR result</param>
        /// <param name="patterns">
        ///     List of regex expressions that match the value.
        ///     Example: FindValues(ocrResult, new [] {@"\d{3}[-\.]\d{3}[-\.]\d{4}"});
        /// </param>
        /// <returns>List of candidates that match pattern.</returns>
        public static IList<Finding> FindValues(this OcrResult ocrResult, IList<string> patterns)
        {
            var candidates = FindValuesCandidates(ocrResult, patterns);
            // The string-level Distinct keeps the first occurrence, so a value matched in both
            // PdfText and Text yields a single Finding, in the order it was first found.
            return candidates.Distinct().Select(o => new Finding(o, FindMethod.ByPattern)).ToList();
        }

        public static IList<Finding> FindValues(this OcrResult ocrResult, IList<Qualifier> qualifiers)
        {
            var candidates = FindValuesCandidates(ocrResult, qualifiers);

            // Because candidates is a List<Finding>, this call binds to the Distinct extension
            // defined below in this class, which compares with Finding.Equals. Duplicates are
            // therefore judged by Finding equality rather than by word alone.
            return candidates.Distinct().ToList();
        }

        public static IList<Frequency<string>> FindValuesFrequency(this OcrResult ocrResult, IList<string> patterns)
        {
            var candidates = FindValuesCandidates(ocrResult, patterns);
            // Identical strings are grouped with default case-sensitive equality and counted. For
            // example, "12-345" found once in PdfText and once in Text gives Count 2. The sort
            // puts the highest count first, and ties keep first-seen order because
            // OrderByDescending is stable.
            return candidates.GroupBy(o => o).Select(o => new Frequency<string>
            {
                Key = o.Key,
                Count = o.Count()
            }).OrderByDescending(o => o.Count).ToList();
        }

        private static List<string> FindValuesCandidates(OcrResult ocrResult, IList<string> patterns)
        {
            var result = new List<string>();

            foreach (var pattern in patterns)
            {
                // The "^" prefix combined with Multiline limits PdfText matches to the start of a
                // line. The Text pass below has neither, so any ^ or $ inside a pattern refers to
                // the whole text there.
                result.AddRange(FindValuesCandidates(ocrResult.PdfText, "^" + pattern, true));
            }

            foreach (var pattern in patterns)
            {
                result.AddRange(FindValuesCandidates(ocrResult.Text, pattern, false));
            }

            return result;
        }

        private static List<Finding> FindValuesCandidates(OcrResult ocrResult, IList<Qualifier> qualifiers)
        {
            var result = new List<Finding>();

            foreach (var qualifier in qualifiers)
            {
                // The qualifier's Word is the regex, and its ScoreModifier is copied into every
                // Finding that this qualifier produces.
                result.AddRange(FindValuesCandidates(ocrResult.PdfText, "^" + qualifier.Word, true).Select(o => new Finding(o, FindMethod.ByPattern, qualifier.ScoreModifier)));
            }

            foreach (var qualifier in qualifiers)
            {
                result.AddRange(FindValuesCandidates(ocrResult.Text, qualifier.Word, false).Select(o => new Finding(o, FindMethod.ByPattern, qualifier.ScoreModifier)));
            }

            return result;
        }

        private static IEnumerable<string> FindValuesCandidates(string text, string pattern, bool multiline)
        {
            var options = RegexOptions.IgnoreCase;
            if (multiline)
            {
                options |= RegexOptions.Multiline;
            }

            var regex = new Regex(pattern, options);
            var matches = regex.Matches(text);
            foreach (Match match in matches)
            {
                // For a Match, Captures holds just the whole-match capture, so each full match is
                // yielded once and any groups inside the pattern are ignored.
                foreach (Capture capture in match.Captures)
                {
                    yield return capture.Value;
                }
            }
        }

        /// <summary>
        /// Runs the same two passes as FindValuesCandidates, PdfText anchored and then Text
        /// unanchored, but returns capture group 1 of each match instead of the whole match.
        /// </summary>
        public static List<string> FindValueGroup(OcrResult ocrResult, IList<string> patterns)
        {
            var result = new List<string>();

            foreach (var pattern in patterns)
            {
                result.AddRange(FindValueGroup(ocrResult.PdfText, "^" + pattern, true));
            }

            foreach (var pattern in patterns)
            {
                result.AddRange(FindValueGroup(ocrResult.Text, pattern, false));
            }
            return result;
        }

        private static IEnumerable<string> FindValueGroup(string text, string pattern, bool multiline)
        {
            var options = RegexOptions.IgnoreCase;
            if (multiline)
            {
                options |= RegexOptions.Multiline;
            }

            // In the PdfText pass, the escape sequences \n and \r are removed from the pattern
            // text, so a pattern written to cross a line break in Text, such as "Date:\n(\d+)",
            // becomes "Date:(\d+)".
            if (multiline)
            {
                pattern = pattern.Replace(@"\n", "");
                pattern = pattern.Replace(@"\r", "");
            }

            var regex = new Regex(pattern, options);
            var matches = regex.Matches(text);
            foreach (Match match in matches)
            {
                // A pattern without a group yields nothing. Group 1 is yielded even if it took no
                // part in the match, in which case its value is an empty string.
                if (match.Groups.Count > 1)
                {
                    yield return match.Groups[1].Value;
                }
            }
        }

        public static IList<Finding> FindDates(this OcrResult ocrResult, IList<string> patterns)
        {
            // Words that mix separator kinds are dropped by IsDate. Each remaining word then loses
            // 5 points if TryParseDate cannot read it, or gains 25 if its year equals
            // DateTime.Now.Year. A parseable date from any other year keeps its score.
            var dates = FindValues(ocrResult, patterns)
                .Select(o => o.NormalizeDate())
                .Where(o => o.IsDate())
                .ToList();

            dates.ForEach(o =>
            {
                var date = TryParseDate(o.Word);
                if (!date.HasValue)
                {
                    o.Score -= 5;
                }

                else if (date.Value.Year == DateTime.Now.Year)
                {
                    o.Score += 25;
                }
            });
            return dates;
        }

        /// <summary>
        /// Same scoring as the string overload, but each Finding starts from its qualifier's
        /// ScoreModifier.
        /// </summary>
        public static IList<Finding> FindDates(this OcrResult ocrResult, IList<Qualifier> patterns)
        {
            var dates = FindValues(ocrResult, patterns)
                .Select(o => o.NormalizeDate())
                .Where(o => o.IsDate())
                .ToList();

            dates.ForEach(o =>
            {
                var date = TryParseDate(o.Word);
                if (!date.HasValue)
                {
                    o.Score -= 5;
                }

                else if (date.Value.Year == DateTime.Now.Year)
                {
                    o.Score += 25;
                }
            });
            return dates;
        }

        /// <summary>
        /// Tries the separators "-", "/" and "." in that order, and for each one tries yyyy-MM-dd,
        /// yy-MM-dd, dd-MM-yyyy and dd-MM-yy; the first exact match wins. Because the formats are
        /// exact, a day or month written without a leading zero fails all of them. A value like
        /// "10-11-12" is read as yy-MM-dd before dd-MM-yy is ever tried.
        /// </summary>
        internal static DateTime? TryParseDate(string value)
        {
            var splitters = new[] { "-", "/", "." };
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            foreach (var splitter in splitters)
            {
                DateTime result;
                if (DateTime.TryParseExact(value, "yyyy" + splitter + "MM" + splitter + "dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    return result;
                }
                if (DateTime.TryParseExact(value, "yy" + splitter + "MM" + splitter + "dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    return result;
                }
                if (DateTime.TryParseExact(value, "dd" + splitter + "MM" + splitter + "yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    return result;
                }
                if (DateTime.TryParseExact(value, "dd" + splitter + "MM" + splitter + "yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Always encodes as JPEG, whatever format the image came from, and returns the whole
        /// encoded stream.
        /// </summary>
        public static byte[] AsBytes(this Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Jpeg);
                using (var reader = new BinaryReader(ms))
                {
                    // Save leaves the position at the end of the stream, so without this rewind
                    // ReadBytes would return an empty array.
                    ms.Seek(0, SeekOrigin.Begin);
                    return reader.ReadBytes((int)ms.Length);
                }
            }
        }

        /// <summary>
        /// Returns false as soon as the word contains two different characters from the set. For
        /// example, "12 03.05" fails because it has both a space and a dot, while "12/03/05" passes
        /// because slash is not in the set. An empty word passes.
        /// </summary>
        public static bool IsDate(this Finding finding)
        {
            var word = finding.Word;
            // The verbatim string contains four characters: dot, backslash, hyphen and space.
            var characters = @".\- ";
            foreach (var c1 in characters)
            {
                foreach (var c2 in characters)
                {
                    if (c1 != c2)
                    {
                        if (word.Contains(c1) && word.Contains(c2))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Key/value results are added first and location results after them. Union keys on Word
        /// plus Method, and these two searches tag ByKey and ByLocation, so the same word can
        /// appear once for each method.
        /// </summary>
        public static IList<Finding> FindValueByKey(this OcrResult ocrResult, IList<string> descriptionQualifiers, IList<string> valueQualifiers)
        {
            var byKey = ocrResult.FindKeyValue(descriptionQualifiers, valueQualifiers);
            var byLocation = ocrResult.FindByLocation(descriptionQualifiers, valueQualifiers);

            return Union(byKey, byLocation);
        }

        public static IList<Finding> FindValueByKey(this OcrResult ocrResult, IList<Qualifier> descriptionQualifiers, IList<string> valueQualifiers)
        {
            var byKey = ocrResult.FindKeyValue(descriptionQualifiers, valueQualifiers);
            // The location search receives only each qualifier's Word, so the description score
            // modifiers do not reach those findings.
            var byLocation = ocrResult.FindByLocation(descriptionQualifiers.Select(o => o.Word).ToList(), valueQualifiers);

            return Union(byKey, byLocation);
        }

        public static IList<Finding> FindValueByKey(this OcrResult ocrResult, IList<string> descriptionQualifiers, IList<Qualifier> valueQualifiers)
        {
            var byKey = ocrResult.FindKeyValue(descriptionQualifiers, valueQualifiers);
            var byLocation = ocrResult.FindByLocation(descriptionQualifiers, valueQualifiers);

            return Union(byKey, byLocation);
        }

        public static IList<Finding> FindValueByKey(this OcrResult ocrResult, IList<Qualifier> descriptionQualifiers, IList<Qualifier> valueQualifiers)
        {
            var byKey = ocrResult.FindKeyValue(descriptionQualifiers, valueQualifiers);
            var byLocation = ocrResult.FindByLocation(descriptionQualifiers, valueQualifiers);

            return Union(byKey, byLocation);
        }

        /// <summary>
        /// Keeps the order of the first list, then the second. Because each item is checked against
        /// the growing result, repeats within a single list are also dropped.
        /// </summary>
        private static IList<Finding> Union(this IList<Finding> firstFindings, IList<Finding> secondFindings)
        {
            IList<Finding> result = new List<Finding>();
            AddFindings(result, firstFindings);
            AddFindings(result, secondFindings);

            return result;
        }

        private static void AddFindings(IList<Finding> findings, IList<Finding> newFindings)
        {
            foreach (var item in newFindings)
            {
                var exist = false;
                foreach (var existingItem in findings)
                {
                    if (item.Word == existingItem.Word && item.Method == existingItem.Method)
                    {
                        exist = true;
                        break;
                    }
                }
                if (!exist)
                {
                    findings.Add(item);
                }
            }
        }

        /// <summary>
        /// Unlike FindDates, these return every merged finding after NormalizeDate, with no IsDate
        /// filter and no score adjustment.
        /// </summary>
        public static IList<Finding> FindDateByKey(this OcrResult ocrResult, IList<string> descriptionQualifiers, IList<string> valueQualifiers)
        {
            return ocrResult.FindValueByKey(descriptionQualifiers, valueQualifiers).Select(o => o.NormalizeDate()).ToList();
        }

        public static IList<Finding> FindDateByKey(this OcrResult ocrResult, IList<string> descriptionQualifiers, IList<Qualifier> valueQualifiers)
        {
            return ocrResult.FindValueByKey(descriptionQualifiers, valueQualifiers).Select(o => o.NormalizeDate()).ToList();
        }

        public static IList<Finding> FindDateByKey(this OcrResult ocrResult, IList<Qualifier> descriptionQualifiers, IList<Qualifier> valueQualifiers)
        {
            return ocrResult.FindValueByKey(descriptionQualifiers, valueQualifiers).Select(o => o.NormalizeDate()).ToList();
        }

        /// <summary>
        /// These overloads only wrap strings into Qualifier objects before calling the
        /// Qualifier/Qualifier version.
        /// </summary>
        public static IList<Finding> FindKeyValue(this OcrResult ocrResult, IList<Qualifier> descriptionQualifiers, IList<string> valueQualifiers)
        {
            return ocrResult.FindKeyValue(descriptionQualifiers, valueQualifiers.Select(o => new Qualifier(o)).ToList());
        }

        public static IList<Finding> FindKeyValue(this OcrResult ocrResult, IList<string> descriptionQualifiers, IList<string> valueQualifiers)
        {
            return ocrResult.FindKeyValue(descriptionQualifiers.Select(o => new Qualifier(o)).ToList(), valueQualifiers.Select(o => new Qualifier(o)).ToList());
        }

        public static IList<Finding> FindKeyValue(this OcrResult ocrResult, IList<string> descriptionQualifiers, IList<Qualifier> valueQualifiers)
        {
            return ocrResult.FindKeyValue(descriptionQualifiers.Select(o => new Qualifier(o)).ToList(), valueQualifiers);
        }

        /// <summary>
        /// Makes three passes over every pattern built by BuildPatterns: PdfText anchored at line
        /// starts, then Text unanchored, then PdfText unanchored. PdfText captures get a rectangle
        /// by searching for the captured text itself, using the first hit or the default when there
        /// is none. Text captures carry no location.
        /// </summary>
        public static IList<Finding> FindKeyValue(this OcrResult ocrResult, IList<Qualifier> descriptionQualifiers, IList<Qualifier> valueQualifiers)
        {
            var result = new List<Finding>();
            var patterns = BuildPatterns(descriptionQualifiers, valueQualifiers);

            foreach (var pattern in patterns)
            {
                result.AddRange(FindValueGroup(ocrResult.PdfText, "^" + pattern.Word, true)
                        .Select(o => new Finding(o, ocrResult.FindRectangle(new[] { o }).List.FirstOrDefault(), FindMethod.ByKey, pattern.ScoreModifier)));
            }

            foreach (var pattern in patterns)
            {
                result.AddRange(FindValueGroup(ocrResult.Text, pattern.Word, false)
                        .Select(o => new Finding(o, FindMethod.ByKey, pattern.ScoreModifier)));
            }

            foreach (var pattern in patterns)
            {
                result.AddRange(FindValueGroup(ocrResult.PdfText, pattern.Word, true)
                        .Select(o => new Finding(o, ocrResult.FindRectangle(new[] { o }).List.FirstOrDefault(), FindMethod.ByKey, pattern.ScoreModifier)));
            }

            // Binds to the Distinct below, which keeps the earliest of equal findings, so anchored
            // PdfText matches come before the others.
            return result.Distinct();
        }

        /// <summary>
        /// Keeps the first of any findings that Finding.Equals reports equal and preserves order.
        /// Each item is compared with all items already kept.
        /// </summary>
        public static List<Finding> Distinct(this List<Finding> findings)
        {
            var result = new List<Finding>();

            foreach (var finding in findings)
            {
                if (!result.Any(o => o.Equals(finding)))
                {
                    result.Add(finding);
                }
            }

            return result;
        }

        /// <summary>
        /// Each pattern gets IgnoreCase, Multiline and a 250 ms match timeout. If the timeout
        /// fires, the pattern is skipped, but groups already taken from PdfText stay in the result
        /// when only the Text search times out.
        /// </summary>
        public static IList<string> FindGroups(this OcrResult ocrResult, IList<string> patterns)
        {
            var result = new List<string>();

            foreach (var pattern in patterns)
            {
                var options = RegexOptions.IgnoreCase | RegexOptions.Multiline;
                var timeout = TimeSpan.FromMilliseconds(250);
                var regex = new Regex(pattern, options, timeout);
                try
                {
                    result.AddRange(FindGroups(regex, ocrResult.PdfText));
                    result.AddRange(FindGroups(regex, ocrResult.Text));
                }
                catch (RegexMatchTimeoutException)
                {
                    continue;
                }
            }

            return result.ToList();
        }

        private static IEnumerable<string> FindGroups(this Regex regex, string text)
        {
            var matches = regex.Matches(text);
            // Only the first match counts. Skip(1) drops group 0, the whole match, so the yielded
            // values are the pattern's own groups in order, with an empty string for any group
            // that did not match.
            if (matches.Count > 0)
            {
                var match = matches[0];
                foreach (Group group in match.Groups.OfType<Group>().Skip(1))
                {
                    yield return group.Value;
                }
            }
        }

        /// <summary>
        /// Round-trips through the Qualifier overload and returns only the pattern text, so score
        /// modifiers are dropped.
        /// </summary>
        public static List<string> BuildPatterns(this IEnumerable<string> descriptionQualifiers, IEnumerable<string> valueQualifiers)
        {
            return BuildPatterns(descriptionQualifiers.Select(o => new Qualifier(o)), valueQualifiers.Select(o => new Qualifier(o))).Select(o => o.Word).ToList();
        }

        /// <summary>
        /// Builds the cross product in description-major order, summing the two score modifiers for
        /// each pair. For example, 2 descriptions and 3 values give 6 patterns.
        /// </summary>
        public static List<Pattern> BuildPatterns(this IEnumerable<Qualifier> descriptionQualifiers, IEnumerable<Qualifier> valueQualifiers)
        {
            var result = new List<Pattern>();
            foreach (var descQualifier in descriptionQualifiers)
            {
                foreach (var valueQualifier in valueQualifiers)
                {
                    // An empty description paired with the generic word pattern @"([\w/-]+)" is
                    // skipped, because that pair would capture nearly any word.
                    if (string.IsNullOrEmpty(descQualifier.Word) && valueQualifier.Word == @"([\w/-]+)")
                    {
                        continue;
                    }
                    // A description of just "^" means the value must fill its line, with only
                    // whitespace around it up to $.
                    if (descQualifier.Word == "^")
                    {
                        result.Add(new Pattern(descQualifier.Word.ToRegex() + @"[\t\n\r ]*" + valueQualifier.Word.ToRegex() + @"[\t\n\r ]*$", descQualifier.ScoreModifier + valueQualifier.ScoreModifier));
                    }
                    else
                    {
                        // Otherwise the pattern is description, optional whitespace, at most one
                        // of ":", ";", "i" or "-", optional whitespace, then the value. For
                        // example, "Due date" with "(\d+)" becomes "Due[\t\n\r ]+date[\t\n\r
                        // ]*[:;i-]?[\t\n\r ]*(\d+)".
                        result.Add(new Pattern(descQualifier.Word.ToRegex() + @"[\t\n\r ]*[:;i-]?[\t\n\r ]*" + valueQualifier.Word.ToRegex(), descQualifier.ScoreModifier + valueQualifier.ScoreModifier));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rewrites spaces into whitespace classes. A space followed by "*" becomes zero or more
        /// whitespace, a space followed by "+" becomes one or more, and any other space becomes one
        /// or more. The first replacement skips spaces before "*", "+" or "]", which keeps the
        /// two-character forms intact for the next steps and leaves a class such as "[^ ]"
        /// untouched. For example, "your decision:" becomes "your[\t\n\r ]+decision:".
        /// </summary>
        private static string ToRegex(this string qualifier)
        {
            qualifier = Regex.Replace(qualifier, @" (?![*+\]])", @"[\t\n\r ]+");
            qualifier = Regex.Replace(qualifier, @" \*", @"[\t\n\r ]*");
            qualifier = Regex.Replace(qualifier, @" \+", @"[\t\n\r ]+");

            return qualifier;
        }

        /// <summary>
        /// Builds a new list in which every item is replaced by its own Clone result. How deep each
        /// copy goes depends on the item type's Clone.
        /// </summary>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Each pass finds the first run of at least minSize copies of the character and deletes
        /// that whole run, including any copies beyond minSize. For example, "a---b" with '-' and 2
        /// becomes "ab", while "a-b" stays unchanged.
        /// </summary>
        public static string RemoveRepeatedCharacter(this string text, char @char, int minSize)
        {
            var repeatedText = new string(@char, minSize);

            while (text.Contains(repeatedText))
            {
                // The length test comes before the index, so a run that ends the text stops at its
                // end without reading past it.
                for (var index = text.IndexOf(repeatedText); text.Length > index && text[index] == @char; text = text.Remove(index, 1))
                    ;
            }

            return text;
        }
    }
}
