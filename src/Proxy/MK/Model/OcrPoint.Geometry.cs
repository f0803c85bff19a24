/*
 * Geometry helpers for an OCR point: it can be viewed as a zero-size rectangle, measure its
 * straight-line distance to another point, and build the integer mean of several word centers.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    public partial class OcrPoint : IHasCoordinates
    {
        //--------------------------------------------------
        public OcrRectangle Location
        {
            get
            {
                // Zero width and height make the point usable wherever an IHasCoordinates
                // rectangle is expected.
                return new OcrRectangle { X = this.X, Y = this.Y, Height = 0, Width = 0 };
            }
        }

        //--------------------------------------------------
        public double Distance(OcrPoint anotherPoint)
        {
            int xdiff = (X - anotherPoint.X);
            int ydiff = (Y - anotherPoint.Y);

            // Euclidean distance, e.g. (0,0) to (3,4) gives sqrt(9+16) = 5.
            return Math.Sqrt(Math.Pow(xdiff, 2) + Math.Pow(ydiff, 2));
        }

        /// <summary>
        /// Calculate the center of the given matching hint words
        /// </summary>
        public static OcrPoint AsCenterOf(IEnumerable<OcrWord> words)
        {
            int totalX = 0;
            int totalY = 0;
            foreach (var word in words)
            {
                OcrPoint loc = word.Location.Center;
                totalX += loc.X;
                totalY += loc.Y;
            }
            // Integer division truncates, so centers (1,1) and (2,4) give totals 3 and 5, and the
            // result is (1,2); an empty sequence divides by zero and throws.
            totalX = totalX / words.Count();
            totalY = totalY / words.Count();
            return new OcrPoint { X = totalX, Y = totalY };
        }
    }
}
