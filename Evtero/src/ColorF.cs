/*
 * Holds four unclamped float channels. The static helpers take operands by ref and write a new
 * value to out, channel by channel, so results can go negative or past any range the channels are
 * meant to keep.
 */
namespace Evtero
{
    /// <summary>
    /// Colour with float channels, for arithmetic on colours (particles).
    /// </summary>
    public struct ColorF
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public ColorF(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public static void Add(ref ColorF a, ref ColorF b, out ColorF result)
        {
            // Every operand channel is read before result is assigned, so result may be the same
            // variable as a or b.
            result = new ColorF(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);
        }

        public static void Sub(ref ColorF a, ref ColorF b, out ColorF result)
        {
            result = new ColorF(a.R - b.R, a.G - b.G, a.B - b.B, a.A - b.A);
        }

        public static void Multiply(ref ColorF a, ref ColorF b, out ColorF result)
        {
            result = new ColorF(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);
        }

        public static void Multiply(ref ColorF a, float scale, out ColorF result)
        {
            result = new ColorF(a.R * scale, a.G * scale, a.B * scale, a.A * scale);
        }

        public static void Divide(ref ColorF a, float divider, out ColorF result)
        {
            // A divider of zero follows float rules and gives infinity or NaN in each channel.
            result = new ColorF(a.R / divider, a.G / divider, a.B / divider, a.A / divider);
        }
    }
}
