// A plain stand-in of the Android API (no Android runs here): the device's clipboard, kept in memory.
namespace Android.Text
{
    public class ClipboardManager : Java.Lang.Object
    {
        public string Text { get; set; }
    }
}
