/*
 * Keeps the colour as one packed uint. Each channel property reads or writes a single byte of it
 * by shifting and masking, so equality, hashing and text all work on that one value.
 */
using System;

namespace Evtero
{
    /// <summary>
    /// 32-bit colour packed as 0xAARRGGBB.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        public uint ARGB;

        public static readonly Color White = new Color(0xffffffff);
        public static readonly Color Black = new Color(0xff000000);
        public static readonly Color Yellow = new Color(0xffffff00);
        public static readonly Color Transparent = new Color(0x00000000);

        public Color(uint argb)
        {
            ARGB = argb;
        }

        public Color(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            ARGB = PackColor(r, g, b, a);
        }

        public byte A
        {
            get { return (byte)(ARGB >> 24); }
            // The mask clears only the alpha byte before the new one is shifted in: setting A to
            // 0x80 on White gives 0x80FFFFFF.
            set { ARGB = (ARGB & 0x00ffffff) | ((uint)value << 24); }
        }

        public byte R
        {
            get { return (byte)(ARGB >> 16); }
            set { ARGB = (ARGB & 0xff00ffff) | ((uint)value << 16); }
        }

        public byte G
        {
            get { return (byte)(ARGB >> 8); }
            set { ARGB = (ARGB & 0xffff00ff) | ((uint)value << 8); }
        }

        public byte B
        {
            get { return (byte)ARGB; }
            set { ARGB = (ARGB & 0xffffff00) | value; }
        }

        public static uint PackColor(byte r, byte g, byte b, byte a)
        {
            // Example: r 0x12, g 0x34, b 0x56 and a 0xFF pack to 0xFF123456.
            return ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        public static Color LinearInterpolation(Color from, Color to, float amount)
        {
            return new Color(
                Lerp(from.R, to.R, amount),
                Lerp(from.G, to.G, amount),
                Lerp(from.B, to.B, amount),
                Lerp(from.A, to.A, amount));
        }

        static byte Lerp(byte from, byte to, float amount)
        {
            // Amount is not clamped, so results beyond either end are limited to 0..255. Adding
            // 0.5 before the cast rounds to nearest: 0 to 255 at 0.5 gives 127.5, which becomes
            // 128.
            float value = from + (to - from) * amount;
            return (byte)(value < 0 ? 0 : (value > 255 ? 255 : value + 0.5f));
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.ARGB == b.ARGB;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.ARGB != b.ARGB;
        }

        public bool Equals(Color other)
        {
            return ARGB == other.ARGB;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && ((Color)obj).ARGB == ARGB;
        }

        public override int GetHashCode()
        {
            // Reuses the packed bits, so colours that compare equal always hash equal.
            return (int)ARGB;
        }

        public override string ToString()
        {
            // Eight upper-case hex digits in AARRGGBB order; White gives FFFFFFFF.
            return ARGB.ToString("X8");
        }
    }
}
