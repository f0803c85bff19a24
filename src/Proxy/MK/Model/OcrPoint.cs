/*
 * An integer X/Y point in a partial class; the parameterless constructor leaves both coordinates
 * at zero.
 */
using System.Diagnostics;
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    [DebuggerDisplay("X:{X},Y:{Y}")]
    public partial class OcrPoint
    {
        public OcrPoint()
        {

        }

        public OcrPoint(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }
}
