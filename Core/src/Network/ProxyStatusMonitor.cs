using System.Net;
using System.Net.Http;
using Android.Content;
using Evtero;

namespace Core.Network
{
    /// <summary>
    /// Keeps the system proxy: read at start, again (on the given thread) when Android broadcasts a
    /// proxy change, and again when the network status has changed since the last read, since each
    /// network has its own proxy.
    /// </summary>
    public class ProxyStatusMonitor : BroadcastReceiver, IProxyStatusMonitor
    {
        public const string ProxyChangeAction = "android.intent.action.PROXY_CHANGE";

        private readonly IThreadEnvironment _threadEnvironment;
        private readonly INetworkStatusMonitor _networkStatusMonitor;
        private NetworkStatus _readOnStatus;
        private IWebProxy _proxy;

        public ProxyStatusMonitor(Context context, IThreadEnvironment threadEnvironment, INetworkStatusMonitor networkStatusMonitor)
        {
            _threadEnvironment = threadEnvironment;
            _networkStatusMonitor = networkStatusMonitor;
            Read();
            context.RegisterReceiver(this, new IntentFilter(ProxyChangeAction));
        }

        public IWebProxy Proxy
        {
            get
            {
                if (_networkStatusMonitor.Status != _readOnStatus)
                {
                    Read();
                }
                return _proxy;
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _threadEnvironment.SynchronizationContext.Post(_ => Read(), null);
        }

        private void Read()
        {
            _readOnStatus = _networkStatusMonitor.Status;
            _proxy = HttpClient.DefaultProxy;
        }
    }
}
