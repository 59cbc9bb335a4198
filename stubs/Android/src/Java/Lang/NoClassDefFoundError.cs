// A plain stand-in of the Android API (no Android runs here): a Java class the runtime does not have.
namespace Java.Lang
{
    public class NoClassDefFoundError : Exception
    {
        public NoClassDefFoundError(string className) : base(className)
        {
        }
    }
}
