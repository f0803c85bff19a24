/*
 * Holds a word and a score modifier that defaults to 0. Both are fixed outside this assembly once
 * built, since the setters are internal.
 */
using System.Diagnostics;

namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    [DebuggerDisplay("{Word}")]
    public class Qualifier
    {
        [DebuggerStepThrough]
        public Qualifier(string word)
        {
            Word = word;
            ScoreModifier = 0;
        }

        [DebuggerStepThrough]
        public Qualifier(string word, int scoreModifier)
        {
            Word = word;
            ScoreModifier = scoreModifier;
        }

        public string Word { get; internal set; }

        public int ScoreModifier { get; internal set; }
    }
}
