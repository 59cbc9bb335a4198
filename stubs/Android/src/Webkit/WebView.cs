// A plain stand-in of the Android API (no Android runs here): a web view; it shows nothing.
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : View
    {
        private readonly WebSettings _settings = new WebSettings();

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings
        {
            get { return _settings; }
        }
    }
}
