// A plain stand-in of the Android API (no Android runs here): java.util.Random.
namespace Java.Util
{
    public class Random : Java.Lang.Object
    {
        private readonly System.Random _random = new System.Random();

        /// <summary>
        /// Any int, negative ones included, as Java's nextInt().
        /// </summary>
        public int NextInt()
        {
            return (int)(uint)_random.NextInt64(0, 1L << 32);
        }
    }
}
