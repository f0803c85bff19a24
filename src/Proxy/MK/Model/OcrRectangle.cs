/*
 * An integer rectangle with geometry helpers used on OCR bounds. It can be built from raw values,
 * from a System.Drawing.Rectangle, or as the bounding box of several rectangles, and it compares
 * by position and size only.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK.Model
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;

    [DebuggerDisplay("X:{X},Y:{Y} W:{Width},H:{Height} {Text}")]
    public class OcrRectangle : IHasCoordinates, IEquatable<OcrRectangle>
    {
        public OcrRectangle()
        {
        }

        public OcrRectangle(Rectangle location)
        {
            this.X = location.X;
            this.Y = location.Y;
            this.Width = location.Width;
            this.Height = location.Height;
        }

        /// <summary>
        /// Returns this same instance, so a rectangle's location is the rectangle itself.
        /// </summary>
        public OcrRectangle Location { get { return this; } }

        /// <summary>
        /// Optional label shown in the debugger display; it is not part of equality.
        /// </summary>
        internal string Text { get; set; }

        /// <summary>
        /// Bounding box of all the rectangles: it starts from the first and widens for each edge
        /// lying outside. For example, (0,0,10,10) and (5,20,10,5) give (0,0,15,25). An empty
        /// sequence throws from First(), and the sequence is enumerated more than once.
        /// </summary>
        public OcrRectangle(IEnumerable<OcrRectangle> rectangles)
        {
            if (rectangles == null)
            {
                throw new ArgumentNullException("rectangles");
            }

            X = rectangles.First().X;
            Y = rectangles.First().Y;
            Width = rectangles.First().Width;
            Height = rectangles.First().Height;

            foreach (var rectangle in rectangles)
            {
                if (X > rectangle.X)
                {
                    Width += X - rectangle.X;
                    X = rectangle.X;
                }

                if (X + Width < (rectangle.X + rectangle.Width))
                {
                    Width += (rectangle.X + rectangle.Width) - (X + Width);
                }

                if (Y > rectangle.Y)
                {
                    Height += Y - rectangle.Y;
                    Y = rectangle.Y;
                }

                if (Y + Height < (rectangle.Y + rectangle.Height))
                {
                    Height += (rectangle.Y + rectangle.Height) - (Y + Height);
                }
            }
        }

        public OcrRectangle(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public OcrPoint[] Corners
        {
            get
            {
                // Corners run top-left, top-right, bottom-right, bottom-left, taking Y as the top
                // edge.
                return new[]
                {
                    new OcrPoint(this.X, this.Y),
                    new OcrPoint(this.X + this.Width,this.Y),
                    new OcrPoint(this.X + this.Width, this.Y + this.Height),
                    new OcrPoint(this.X, this.Y + this.Height) };
            }
        }

        public OcrPoint Center
        {
            get
            {
                // Uses integer division, so (10,20,5,7) gives (12,23).
                return new OcrPoint
                {
                    X = this.X + (this.Width / 2),
                    Y = this.Y + (this.Height / 2)
                };
            }
        }

        internal bool IsOnLeftSide(OcrPage ocrPage)
        {
            // Both edges must lie left of half the page width. On a 1000-wide page, X 100 W 300 is
            // on the left, while X 400 W 200 straddles the middle and is neither left nor right.
            return this.X < ocrPage.Location.Width / 2 && this.X + this.Width < ocrPage.Location.Width / 2;
        }

        internal bool IsOnRightSide(OcrPage ocrPage)
        {
            return this.X > ocrPage.Location.Width / 2 && this.X + this.Width > ocrPage.Location.Width / 2;
        }

        /// <summary>
        /// True whenever this top edge is above the other's bottom edge, so a vertical overlap also
        /// counts: Y 50 against Y 40 H 20 gives 50 &lt; 60.
        /// </summary>
        internal bool IsAbove(OcrRectangle ocrRectangle)
        {
            return Y < (ocrRectangle.Y + ocrRectangle.Height);
        }

        /// <summary>
        /// Compares X, Y, Width and Height, ignores Text, and never equals null.
        /// </summary>
        public bool Equals(OcrRectangle other)
        {
            if (other == null)
                return false;

            return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        }
    }
}
