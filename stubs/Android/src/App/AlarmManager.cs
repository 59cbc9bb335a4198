// A plain stand-in of the Android API (no Android runs here): alarms that send their pending
// intent at a wall-clock time (milliseconds since 1970), while this process runs.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.App
{
    public class AlarmManager : Java.Lang.Object
    {
        private readonly List<KeyValuePair<PendingIntent, Timer>> _alarms = new List<KeyValuePair<PendingIntent, Timer>>();

        /// <summary>
        /// An alarm for an equal pending intent replaces the earlier one.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            var due = Math.Max(0, triggerAtMillis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            lock (_alarms)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    lock (_alarms)
                    {
                        _alarms.RemoveAll(pair => pair.Value == timer);
                    }
                    operation.Send();
                });
                _alarms.Add(new KeyValuePair<PendingIntent, Timer>(operation, timer));
                timer.Change(due, Timeout.Infinite);
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                foreach (var pair in _alarms.FindAll(pair => pair.Key.SameAs(operation)))
                {
                    pair.Value.Dispose();
                    _alarms.Remove(pair);
                }
            }
        }
    }
}
