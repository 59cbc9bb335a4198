// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// the device's tags, alias and custom fields are kept here and sent nowhere.
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Com.Galmeria
{
    public static class GalmeriaService
    {
        private static readonly List<string> Tags = new List<string>();
        private static readonly Dictionary<string, string> CustomFields = new Dictionary<string, string>();

        public static bool IsReady
        {
            get { return GalmeriaManager.Ready; }
        }

        public static string DeviceAlias { get; private set; }

        public static string[] DeviceTags
        {
            get
            {
                lock (Tags)
                {
                    return Tags.ToArray();
                }
            }
        }

        /// <summary>
        /// Unread inbox messages: none arrive without the server.
        /// </summary>
        public static int UnreadMessages
        {
            get { return 0; }
        }

        /// <summary>
        /// The SDK reports the app's sessions to the server; there is none here.
        /// </summary>
        public static void OnStart()
        {
        }

        public static void OnStop()
        {
        }

        /// <summary>
        /// Reads the Galmeria fields a push left in the launch intent's extras (the opened message).
        /// </summary>
        public static void ParseExtraFields(Bundle extras)
        {
            if (extras != null && extras.ContainsKey("apbcd"))
            {
                Utils.Utils.Debug("Opened from rich message " + extras.GetString("apbcd"));
            }
        }

        public static bool AddTagsToDevice(IList<string> tags)
        {
            lock (Tags)
            {
                Tags.AddRange(tags.Where(t => !Tags.Contains(t)));
            }
            return true;
        }

        public static bool RemoveTagsFromDevice(IList<string> tags)
        {
            lock (Tags)
            {
                Tags.RemoveAll(tags.Contains);
            }
            return true;
        }

        public static bool SetDeviceAlias(string alias)
        {
            DeviceAlias = alias;
            return true;
        }

        public static void SetCustomField(string key, string value)
        {
            lock (CustomFields)
            {
                CustomFields[key] = value;
            }
        }
    }
}
