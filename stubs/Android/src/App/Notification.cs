// A plain stand-in of the Android API (no Android runs here): what a notification shows and does
// when tapped.
using Android.Content;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// SetLatestEventInfo here only stores its title, text and intent and ignores the context;
    /// Android also builds the ContentView from them.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        public Notification(int icon, string tickerText) : this(icon, tickerText, Java.Lang.JavaSystem.CurrentTimeMillis())
        {
        }

        public Notification(int icon, string tickerText, long when)
        {
            Icon = icon;
            TickerText = tickerText;
            When = when;
        }

        public int Icon { get; private set; }

        public string TickerText { get; private set; }

        public long When { get; private set; }

        public NotificationFlags Flags { get; set; }

        public NotificationDefaults Defaults { get; set; }

        public RemoteViews ContentView { get; set; }

        public Android.Net.Uri Sound { get; set; }

        public string ContentTitle { get; private set; }

        public string ContentText { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            ContentTitle = contentTitle;
            ContentText = contentText;
            ContentIntent = contentIntent;
        }
    }
}
