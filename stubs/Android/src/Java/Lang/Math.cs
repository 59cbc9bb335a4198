// A plain stand-in of the Android API (no Android runs here).
namespace Java.Lang
{
    public static class Math
    {
        public static long Min(long a, long b)
        {
            return System.Math.Min(a, b);
        }
    }
}
