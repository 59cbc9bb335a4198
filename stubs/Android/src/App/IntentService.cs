// A plain stand-in of the Android API (no Android runs here): a service that handles each intent
// started on it, one after another, on its own worker thread.
using System.Threading.Tasks;
using Android.Content;

namespace Android.App
{
    public abstract class IntentService : Service
    {
        private readonly object _worker = new object();

        protected IntentService(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        protected abstract void OnHandleIntent(Intent intent);

        internal override void PerformStart(Context context, Intent intent)
        {
            base.PerformStart(context, intent);
            Task.Run(() =>
            {
                lock (_worker)
                {
                    OnHandleIntent(intent);
                }
            });
        }

    }
}
