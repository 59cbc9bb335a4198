// A plain stand-in of the Android API (no Android runs here): a web view's settings; its user
// agent names this machine's OS as Android's default one names the device.
namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public WebSettings()
        {
            UserAgentString = "Mozilla/5.0 (Linux; Android " + OS.Build.VERSION.Release + "; " + OS.Build.Model + ") AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36";
        }

        public string UserAgentString { get; set; }
    }
}
