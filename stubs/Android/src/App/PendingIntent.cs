// A plain stand-in of the Android API (no Android runs here): an intent the app hands to the
// system (an alarm, a notification) to be started later as if by the app.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly List<PendingIntent> Existing = new List<PendingIntent>();

        private readonly Context _context;
        private readonly int _requestCode;
        private readonly bool _service;

        private PendingIntent(Context context, int requestCode, Intent intent, bool service)
        {
            _context = context;
            _requestCode = requestCode;
            Intent = intent;
            _service = service;
        }

        /// <summary>
        /// The intent it starts; with UpdateCurrent an earlier equal one gets the new extras.
        /// </summary>
        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(context, requestCode, intent, flags, false);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(context, requestCode, intent, flags, true);
        }

        /// <summary>
        /// As on Android, two pending intents are the same when their kind, request code and intent
        /// (apart from its extras) are.
        /// </summary>
        private static PendingIntent Get(Context context, int requestCode, Intent intent, PendingIntentFlags flags, bool service)
        {
            lock (Existing)
            {
                var existing = Existing.Find(p => p._service == service && p._requestCode == requestCode && p.Intent.FilterEquals(intent));
                if (existing != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    Existing.Remove(existing);
                    existing = null;
                }
                if (existing != null)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                    {
                        existing.Intent = intent;
                    }
                    return existing;
                }
                var created = new PendingIntent(context, requestCode, intent, service);
                Existing.Add(created);
                return created;
            }
        }

        internal bool SameAs(PendingIntent other)
        {
            return other != null && other._service == _service && other._requestCode == _requestCode && other.Intent.FilterEquals(Intent);
        }

        public void Send()
        {
            if (_service)
            {
                _context.StartService(Intent);
            }
            else
            {
                _context.StartActivity(Intent);
            }
        }
    }
}
