// A plain stand-in of the Android API (no Android runs here): the activity's window and the view it shows.
namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        public View DecorView { get; internal set; }
    }
}
