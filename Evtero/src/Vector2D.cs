/*
 * A two-component float vector with per-component arithmetic, used both through named static
 * methods and through operators that compute the same results. The ref/out overloads give the same
 * values as the value forms but write them to an out parameter. Equality compares components
 * exactly, and the hash code is built to agree with it.
 */
using System;

namespace Evtero
{
    public struct Vector2D : IEquatable<Vector2D>
    {
        public float X;
        public float Y;

        public static readonly Vector2D Zero = new Vector2D(0, 0);
        public static readonly Vector2D One = new Vector2D(1, 1);

        public Vector2D(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Puts one value in both components, so new Vector2D(3) is (3, 3).
        /// </summary>
        public Vector2D(float value)
        {
            X = value;
            Y = value;
        }

        public Vector2D(Vector2D v)
        {
            X = v.X;
            Y = v.Y;
        }

        public Vector2D(Point p)
        {
            X = p.X;
            Y = p.Y;
        }

        /// <summary>
        /// Width becomes X and Height becomes Y.
        /// </summary>
        public Vector2D(Size s)
        {
            X = s.Width;
            Y = s.Height;
        }

        /// <summary>
        /// The square root of LengthSquared; (3, 4) gives 25, then 5. Use LengthSquared when only
        /// comparing lengths, to skip the root.
        /// </summary>
        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y;
        }

        /// <summary>
        /// An amount of 0 gives from, 1 gives to, and values outside 0..1 go past the ends; from
        /// (0, 0) to (10, 20) at 0.25 gives (2.5, 5).
        /// </summary>
        public static Vector2D LinearInterpolation(Vector2D from, Vector2D to, float amount)
        {
            return new Vector2D(from.X + (to.X - from.X) * amount, from.Y + (to.Y - from.Y) * amount);
        }

        public static Vector2D Add(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static void Add(ref Vector2D a, ref Vector2D b, out Vector2D result)
        {
            result = new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2D Subtract(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Per component, not a dot product: (2, 3) and (4, 5) give (8, 15).
        /// </summary>
        public static Vector2D Multiply(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X * b.X, a.Y * b.Y);
        }

        public static Vector2D Multiply(Vector2D a, float scale)
        {
            return new Vector2D(a.X * scale, a.Y * scale);
        }

        public static void Multiply(ref Vector2D a, float scale, out Vector2D result)
        {
            result = new Vector2D(a.X * scale, a.Y * scale);
        }

        /// <summary>
        /// A zero divider follows float rules and gives infinite or NaN components, not an
        /// exception.
        /// </summary>
        public static Vector2D Divide(Vector2D a, float divider)
        {
            return new Vector2D(a.X / divider, a.Y / divider);
        }

        public static float DistanceSquared(Vector2D a, Vector2D b)
        {
            float dx = a.X - b.X;
            float dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Each component is divided by the length, so (3, 4) with length 5 gives (0.6, 0.8).
        /// </summary>
        public static void Normalize(ref Vector2D v, out Vector2D result)
        {
            // A zero vector stays zero.
            float length = v.Length();
            result = length > 0 ? new Vector2D(v.X / length, v.Y / length) : Zero;
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2D operator -(Vector2D a)
        {
            return new Vector2D(-a.X, -a.Y);
        }

        public static Vector2D operator *(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X * b.X, a.Y * b.Y);
        }

        public static Vector2D operator *(Vector2D a, float scale)
        {
            return new Vector2D(a.X * scale, a.Y * scale);
        }

        public static Vector2D operator *(float scale, Vector2D a)
        {
            return new Vector2D(a.X * scale, a.Y * scale);
        }

        /// <summary>
        /// Divides per component, so each component of b acts as its own divider.
        /// </summary>
        public static Vector2D operator /(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X / b.X, a.Y / b.Y);
        }

        public static Vector2D operator /(Vector2D a, float divider)
        {
            return new Vector2D(a.X / divider, a.Y / divider);
        }

        /// <summary>
        /// An exact comparison with no tolerance, so values that differ only by rounding are
        /// unequal.
        /// </summary>
        public static bool operator ==(Vector2D a, Vector2D b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Vector2D a, Vector2D b)
        {
            return !(a == b);
        }

        public bool Equals(Vector2D other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2D && this == (Vector2D)obj;
        }

        /// <summary>
        /// Y is scaled before the xor so that swapped components, such as (1, 2) and (2, 1),
        /// usually hash apart.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", X, Y);
        }
    }
}
