// A plain stand-in of the Android API (no Android runs here): a Java exception.
namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }
}
