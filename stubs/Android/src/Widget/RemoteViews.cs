// A plain stand-in of the Android API (no Android runs here): a layout shown by another process
// (a notification's); it keeps the texts set on its views.
using System.Collections.Generic;

namespace Android.Widget
{
    public class RemoteViews : Java.Lang.Object
    {
        private readonly Dictionary<int, string> _texts = new Dictionary<int, string>();

        public RemoteViews(string packageName, int layoutId)
        {
            Package = packageName;
            LayoutId = layoutId;
        }

        public string Package { get; private set; }

        public int LayoutId { get; private set; }

        public void SetTextViewText(int viewId, string text)
        {
            _texts[viewId] = text;
        }

        /// <summary>
        /// The text set on a view, as the notification shows it; null when none was set.
        /// </summary>
        public string GetTextViewText(int viewId)
        {
            string text;
            return _texts.TryGetValue(viewId, out text) ? text : null;
        }
    }
}
