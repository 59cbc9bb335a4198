/*
 * Reads connectivity from Android's ConnectivityManager at construction and again on each
 * connectivity broadcast. Each new snapshot is posted to the thread environment's synchronization
 * context and becomes visible through Status only once that post runs.
 */
using Android.Content;
using Android.Net;
using Evtero;

namespace Core.Network
{
    /// <summary>
    /// Keeps the device's network status: read at start, then updated on the given thread whenever
    /// Android broadcasts a connectivity change.
    /// </summary>
    public class NetworkStatusMonitor : BroadcastReceiver, INetworkStatusMonitor
    {
        private readonly IThreadEnvironment _threadEnvironment;
        /// <summary>
        /// Volatile, since Status may be read on threads other than the one that assigns it; each
        /// change swaps in a new snapshot object.
        /// </summary>
        private volatile NetworkStatus _status;

        public NetworkStatusMonitor(Context context, IThreadEnvironment threadEnvironment)
        {
            _threadEnvironment = threadEnvironment;
            _status = ReadStatus(context);
            context.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        public NetworkStatus Status
        {
            get { return _status; }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var status = ReadStatus(context);
            _threadEnvironment.SynchronizationContext.Post(_ => _status = status, null);
        }

        private static NetworkStatus ReadStatus(Context context)
        {
            var connectivity = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
            var info = connectivity != null ? connectivity.ActiveNetworkInfo : null;
            // Connecting counts as connected; a missing service or no active network counts as
            // disconnected.
            return new NetworkStatus(info != null && info.IsConnectedOrConnecting);
        }
    }
}
