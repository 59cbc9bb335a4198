// A plain stand-in of the Android API (no Android runs here): a rectangle of the screen.
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public void Layout(int l, int t, int r, int b)
        {
            Width = r - l;
            Height = b - t;
        }
    }
}
