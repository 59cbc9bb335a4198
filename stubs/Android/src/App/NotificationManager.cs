// A plain stand-in of the Android API (no Android runs here): the status bar's notifications,
// kept by id; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<int, Notification> _shown = new Dictionary<int, Notification>();

        /// <summary>
        /// A notification with the id of one already shown replaces it.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (_shown)
            {
                _shown[id] = notification;
            }
        }

        /// <summary>
        /// The notifications shown now (Android gives StatusBarNotification records of them).
        /// </summary>
        public Notification[] GetActiveNotifications()
        {
            lock (_shown)
            {
                return _shown.Values.ToArray();
            }
        }
    }
}
