namespace WeldeRia.MK.Ocr.Proxy.MK
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using WeldeRia.MK.Ocr.Proxy.MK.Model;

    /// <summary>
    /// Items found on the OCR pages of one result, and searches for text by its place on the page.
    /// </summary>
    public class Context<T> where T : IHasCoordinates
    {
        private readonly OcrResult ocrResult;

        public Context(OcrResult ocrResult) : this(ocrResult, new List<T>())
        {
        }

        private Context(OcrResult ocrResult, IList<T> list)
        {
            this.ocrResult = ocrResult;
            this.List = list;
        }

        public IList<T> List { get; }

        /// <summary>
        /// The first item's box; null when nothing was found.
        /// </summary>
        public OcrRectangle Location => this.List.Count > 0 ? this.List[0].Location : null;

        /// <summary>
        /// The first item's text; null when nothing was found.
        /// </summary>
        public string Text => this.Location?.Text;

        private IEnumerable<OcrLine> Lines => this.ocrResult.Pages.SelectMany(o => o.Paragraphs).SelectMany(o => o.Lines).Where(o => o.Text != null && o.Location != null);

        /// <summary>
        /// The box of every match of a qualifier in an OCR line, carrying the matched text.
        /// </summary>
        public Context<OcrRectangle> FindByLocation(IList<string> qualifiers)
        {
            var result = new List<OcrRectangle>();
            foreach (var qualifier in qualifiers)
            {
                var regex = new Regex(qualifier, RegexOptions.IgnoreCase);
                foreach (var line in this.Lines)
                {
                    foreach (Match match in regex.Matches(line.Text))
                    {
                        if (match.Length > 0)
                        {
                            result.Add(Box(line, match.Index, match.Length, match.Value));
                        }
                    }
                }
            }

            return new Context<OcrRectangle>(this.ocrResult, result);
        }

        /// <summary>
        /// For each caption a description finds, the value after it: on the rest of the caption's
        /// line, else on the nearest line below. The value is group 1 of the value pattern, or the
        /// whole match when the pattern has no group.
        /// </summary>
        public IList<Candidate> FindByLocation(IList<Qualifier> descriptions, IList<Qualifier> values)
        {
            var result = new List<Candidate>();
            var valueRegexes = values.Select(o => new Regex(o.Word, RegexOptions.IgnoreCase)).ToList();
            var lines = this.Lines.ToList();

            foreach (var description in descriptions)
            {
                var descriptionRegex = new Regex(description.Word, RegexOptions.IgnoreCase);
                foreach (var line in lines)
                {
                    var caption = descriptionRegex.Match(line.Text);
                    if (!caption.Success)
                    {
                        continue;
                    }

                    var captionBox = Box(line, caption.Index, caption.Length, caption.Value);
                    var lineBelow = lines
                        .Where(o => o.Location.Y > line.Location.Y)
                        .OrderBy(o => captionBox.Corners[0].Distance(o.Location.Corners[0]))
                        .FirstOrDefault();

                    for (var i = 0; i < values.Count; i++)
                    {
                        var candidate = FindValue(line, caption.Index + caption.Length, valueRegexes[i]);
                        if (candidate == null && lineBelow != null)
                        {
                            candidate = FindValue(lineBelow, 0, valueRegexes[i]);
                        }

                        if (candidate != null)
                        {
                            candidate.ScoreModifier = description.ScoreModifier + values[i].ScoreModifier;
                            result.Add(candidate);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The matches of pattern in the OCR lines around this context's location, nearest first.
        /// A line is kept when its top-left corner lies within maxDistance of the caption's and
        /// its left edge within maxOffset of the caption's; Below keeps only lines under it.
        /// </summary>
        public Context<Candidate> FindClosest(string pattern, int maxDistance, SearchDirection direction, int maxOffset)
        {
            var result = new List<Candidate>();
            var caption = this.Location;
            if (caption != null)
            {
                var regex = new Regex(pattern, RegexOptions.IgnoreCase);
                foreach (var line in this.Lines)
                {
                    var distance = caption.Corners[0].Distance(line.Location.Corners[0]);
                    if ((direction == SearchDirection.Below && line.Location.Y <= caption.Y)
                        || Math.Abs(line.Location.X - caption.X) > maxOffset
                        || distance > maxDistance)
                    {
                        continue;
                    }

                    foreach (Match match in regex.Matches(line.Text))
                    {
                        if (match.Length > 0)
                        {
                            result.Add(new Candidate { Word = match.Value, Location = Box(line, match.Index, match.Length, match.Value), Distance = distance });
                        }
                    }
                }
            }

            return new Context<Candidate>(this.ocrResult, result.OrderBy(o => o.Distance).ToList());
        }

        private static Candidate FindValue(OcrLine line, int start, Regex regex)
        {
            var match = regex.Match(line.Text, start);
            var value = match.Groups.Count > 1 ? match.Groups[1] : match.Groups[0];
            if (!match.Success || value.Length == 0)
            {
                return null;
            }

            return new Candidate { Word = value.Value, Location = Box(line, value.Index, value.Length, value.Value) };
        }

        /// <summary>
        /// The box around the line's words that the text from start to start + length covers; the
        /// line's own box when no word can be placed in the line's text.
        /// </summary>
        private static OcrRectangle Box(OcrLine line, int start, int length, string text)
        {
            var boxes = new List<OcrRectangle>();
            var position = 0;
            foreach (var word in line.Words)
            {
                var index = string.IsNullOrEmpty(word.Text) ? -1 : line.Text.IndexOf(word.Text, position, StringComparison.Ordinal);
                if (index < 0)
                {
                    continue;
                }

                position = index + word.Text.Length;
                if (index < start + Math.Max(length, 1) && position > start)
                {
                    boxes.Add(word.Location);
                }
            }

            return new OcrRectangle(boxes.Count > 0 ? boxes : new List<OcrRectangle> { line.Location }) { Text = text };
        }
    }
}
