// A plain stand-in of the Android API (no Android runs here): a service that handles each intent
// started on it, one after another in the order started, off the caller's thread.
using System.Threading.Tasks;
using Android.Content;

namespace Android.App
{
    public abstract class IntentService : Service
    {
        private readonly object _lock = new object();
        private readonly string _name;
        private Task _queue = Task.CompletedTask;

        protected IntentService(string name)
        {
            _name = name;
        }

        protected abstract void OnHandleIntent(Intent intent);

        internal override void PerformStart(Context context, Intent intent)
        {
            lock (_lock)
            {
                base.PerformStart(context, intent);
                _queue = _queue.ContinueWith(_ => OnHandleIntent(intent), TaskScheduler.Default);
            }
        }
    }
}
