/*
 * A value-type integer width and height with value equality. IsEmpty and IsZero both hold only
 * when both sides are zero.
 */
using System;

namespace Evtero
{
    public struct Size : IEquatable<Size>
    {
        public int Width;
        public int Height;

        public static readonly Size Empty = new Size(0, 0);

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public bool IsEmpty
        {
            // A size with only one zero side, such as 0x5, is not empty.
            get { return Width == 0 && Height == 0; }
        }

        /// <summary>
        /// The same as IsEmpty: both sides are zero.
        /// </summary>
        public bool IsZero
        {
            get { return IsEmpty; }
        }

        /// <summary>
        /// The centre of a box of this size at the origin.
        /// </summary>
        public Vector2D GetMiddle()
        {
            // Float division keeps halves: 5x3 gives (2.5, 1.5).
            return new Vector2D(Width / 2f, Height / 2f);
        }

        public static bool operator ==(Size a, Size b)
        {
            return a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(Size a, Size b)
        {
            return !(a == b);
        }

        public bool Equals(Size other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a boxed Size, null included, compares unequal.
            return obj is Size && this == (Size)obj;
        }

        public override int GetHashCode()
        {
            // Height is multiplied so swapped sides tend to hash apart: 2x3 gives 1189, 3x2 gives
            // 793.
            return Width ^ (Height * 397);
        }

        public override string ToString()
        {
            return string.Format("{0}x{1}", Width, Height);
        }
    }
}
