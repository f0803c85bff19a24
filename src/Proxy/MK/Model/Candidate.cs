/*
 * A candidate word with its page location, a distance and a score modifier, whose setters are
 * internal to this assembly.
 */
using System.Diagnostics;

namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    [DebuggerDisplay("{Word}")]
    public class Candidate : IHasCoordinates
    {
        public double Distance { get; internal set; }
        public string Word { get; internal set; }
        public OcrRectangle Location { get; internal set; }
        public int ScoreModifier { get; internal set; }
    }
}
