// A plain stand-in of the Android API (no Android runs here): java.lang.Object as an interface.
using Android.Runtime;

namespace Java.Lang
{
    public interface IObject : IJavaObject
    {
    }
}
