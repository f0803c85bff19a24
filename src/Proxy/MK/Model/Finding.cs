/*
 * A word found in OCR text, with how it was found, an optional location and a score. Every
 * constructor runs the (word, method) one first, which sets the base score from the method. The
 * others then add a score modifier and/or set Location.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerDisplay("{Word} - {Method}")]
    public sealed class Finding
    {
        [DebuggerStepThrough]
        public Finding(string word, OcrRectangle location, FindMethod method, int scoreModifier) : this(word,  method)
        {
            this.Score += scoreModifier;
            this.Location = location;
        }
        [DebuggerStepThrough]
        public Finding(string word, FindMethod method, int scoreModifier) : this(word,  method)
        {
            this.Score += scoreModifier;
        }
        [DebuggerStepThrough]
        public Finding(string word, OcrRectangle location, FindMethod method) : this(word, method)
        {
            this.Location = location;
        }

        [DebuggerStepThrough]
        public Finding(string word, FindMethod method)
        {
            this.Word = word;
            this.Method = method;

            // Base scores are 75 for key and text matches, 25 for pattern, 15 for location and 0
            // for any other method. A ByPattern finding with modifier 10 starts at 35.
            switch (method)
            {
                case FindMethod.ByKey:
                    Score = 75;
                    break;

                case FindMethod.ByText:
                    Score = 75;
                    break;

                case FindMethod.ByPattern:
                    Score = 25;
                    break;

                case FindMethod.ByLocation:
                    Score = 15;
                    break;
                default:
                    Score = 0;
                    break;
            }
        }

        public string Word { get; internal set; }

        public FindMethod Method { get; internal set; }

        public OcrRectangle Location { get; internal set; }

        /// <summary>
        /// Score is publicly settable and is part of Equals and GetHashCode, so changing it while
        /// the finding sits in a hash set or as a dictionary key makes it unfindable there.
        /// </summary>
        public int Score { get; set; }

        [DebuggerStepThrough]
        public override bool Equals(object obj)
        {
            // Two findings are equal when Word, Method and Score match; Location is ignored.
            // Anything that is not a Finding falls back to reference equality.
            if (obj is Finding finding && obj != null)
            {
                return (finding.Word == this.Word) && (finding.Method == this.Method) && (finding.Score == this.Score);
            }
            else
                return base.Equals(obj);
        }

        [DebuggerStepThrough]
        public override int GetHashCode()
        {
            int hashCode = -703896462;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Word);
            hashCode = hashCode * -1521134295 + Method.GetHashCode();
            hashCode = hashCode * -1521134295 + Score.GetHashCode();
            return hashCode;
        }
    }
}
