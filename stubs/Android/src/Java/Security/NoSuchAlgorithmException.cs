// A plain stand-in of the Android API (no Android runs here).
namespace Java.Security
{
    public class NoSuchAlgorithmException : Java.Lang.Exception
    {
        public NoSuchAlgorithmException(string message) : base(message)
        {
        }
    }
}
