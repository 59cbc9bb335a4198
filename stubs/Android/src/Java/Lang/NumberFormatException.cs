// A plain stand-in of the Android API (no Android runs here).
namespace Java.Lang
{
    public class NumberFormatException : Exception
    {
        public NumberFormatException(string message) : base(message)
        {
        }
    }
}
