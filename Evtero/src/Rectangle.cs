/*
 * Integer rectangle kept as a top-left corner plus width and height. Right and Bottom are derived
 * from these, containment is half-open, and equality compares all four fields.
 */
using System;

namespace Evtero
{
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public static readonly Rectangle Empty = new Rectangle(0, 0, 0, 0);

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The float position is cast to int, dropping the fraction toward zero, so (2.7, -1.5)
        /// becomes (2, -1).
        /// </summary>
        public Rectangle(Vector2D position, Size size)
            : this((int)position.X, (int)position.Y, size.Width, size.Height)
        {
        }

        public Rectangle(Size size)
            : this(0, 0, size.Width, size.Height)
        {
        }

        public int Left { get { return X; } }
        public int Top { get { return Y; } }
        public int Right { get { return X + Width; } }
        public int Bottom { get { return Y + Height; } }

        /// <summary>
        /// True only for the all-zero rectangle, matching Empty; a zero-sized rectangle away from
        /// the origin is not empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return Width == 0 && Height == 0 && X == 0 && Y == 0; }
        }

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        public Vector2D Position
        {
            get { return new Vector2D(X, Y); }
        }

        /// <summary>
        /// Right and bottom edges are excluded: a 10-wide rectangle at X 0 contains x 0 to 9, and
        /// one with zero width contains nothing.
        /// </summary>
        public bool Contains(int x, int y)
        {
            return x >= X && x < X + Width && y >= Y && y < Y + Height;
        }

        public bool Contains(Point point)
        {
            return Contains(point.X, point.Y);
        }

        public static bool operator ==(Rectangle a, Rectangle b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(Rectangle a, Rectangle b)
        {
            return !(a == b);
        }

        public bool Equals(Rectangle other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Rectangle && this == (Rectangle)obj;
        }

        public override int GetHashCode()
        {
            // Each field is scaled by a different factor before the XOR so that swapped values
            // rarely hash alike.
            return X ^ (Y * 397) ^ (Width * 7919) ^ (Height * 104729);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2}, {3})", X, Y, Width, Height);
        }
    }
}
