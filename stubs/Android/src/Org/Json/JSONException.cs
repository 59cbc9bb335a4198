// A plain stand-in of the Android API (no Android runs here).
namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message)
        {
        }
    }
}
