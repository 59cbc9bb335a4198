// A plain stand-in of the game's server (the real one can't be had), on 127.0.0.1: it answers the
// requests the app's own services send (Slots.Common.Network.RpcAddresses) from their inputs and
// its own state - users, coins, spins, bonus games - and stands in as well for the event-streaming
// collector (/events/), the Lanmeza API (/lanmeza/), HockeyApp's crash upload (/api/2/apps/) and shared
// gift links (/gifts), and serves the feature packages (/remote_assets/). A request to /maintenance/on
// (or /off) switches the game server's maintenance.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Slots.Common.Config;

namespace GameServer
{
    /// <summary>
    /// The server: Start(port) listens on http://127.0.0.1:port/, Stop() ends it. Each request is
    /// logged as one line. The app finds it through its dynamic config (servers:game_server_url);
    /// the Lanmeza client through LanmezaApi.BASE_API_URL = BaseUrl + "lanmeza/".
    /// </summary>
    public class Server
    {
        private const string EventsPath = "/events/";
        private const string RemoteAssetsPath = "/remote_assets/";
        private const string LanmezaPath = "/lanmeza/";
        private const string HockeyAppPath = "/api/2/apps/";
        private const string MaintenancePath = "/maintenance/";
        private const string GiftsPath = "/gifts";
        private const string TrsPath = "/trs/";

        private readonly HttpListener _listener = new HttpListener();
        // The feature checker's address below the game server's base path, as the app's config has it.
        private readonly string _featureCheckerPath = "/" + (new DynamicConfig().GetValueAsString("servers:feature_checker_url") ?? "usersegm/get_available_features.do");
        private readonly TextWriter _log;
        private readonly GameApi _gameApi;
        private readonly EventCollector _collector = new EventCollector();
        private readonly FeaturePackages _featurePackages = new FeaturePackages();
        private readonly LanmezaApiServer _lanmeza = new LanmezaApiServer();
        private readonly HockeyAppServer _hockeyApp = new HockeyAppServer();
        private readonly RewardServer _rewards;

        public Server()
            : this(Console.Out, new Random())
        {
        }

        public Server(TextWriter log, Random random)
        {
            _log = TextWriter.Synchronized(log);
            _gameApi = new GameApi(random);
            _rewards = new RewardServer(_gameApi);
            _gameApi.Mail = text => _log.WriteLine("{0:HH:mm:ss.fff} mail: {1}", DateTime.Now, text);
        }

        /// <summary>
        /// http://127.0.0.1:port/ once started.
        /// </summary>
        public string BaseUrl { get; private set; }

        public EventCollector Collector
        {
            get { return _collector; }
        }

        public HockeyAppServer HockeyApp
        {
            get { return _hockeyApp; }
        }

        /// <summary>
        /// The game server's methods and settings (versions, maintenance).
        /// </summary>
        public GameApi Api
        {
            get { return _gameApi; }
        }

        /// <summary>
        /// Port 0 takes a free port (BaseUrl tells which).
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _log.WriteLine("Game server stand-in listening on " + BaseUrl);
            Task.Run(Serve);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                string reply;
                string outcome;
                var status = 200;
                byte[] package = null;
                if (path.StartsWith(EventsPath))
                {
                    reply = _collector.Answer(path.Substring(EventsPath.Length), body, BaseUrl + EventsPath.TrimStart('/'), out status);
                    outcome = status.ToString();
                }
                else if (path.StartsWith(RemoteAssetsPath))
                {
                    package = _featurePackages.Answer(path.Substring(RemoteAssetsPath.Length), out status);
                    reply = string.Empty;
                    outcome = status.ToString();
                }
                else if (path.StartsWith(LanmezaPath))
                {
                    reply = _lanmeza.Answer(path.Substring(LanmezaPath.Length), body);
                    outcome = reply;
                }
                else if (path.StartsWith(HockeyAppPath))
                {
                    reply = _hockeyApp.Answer(path.Substring(HockeyAppPath.Length), body, out status);
                    outcome = status.ToString();
                }
                else if (path.StartsWith(MaintenancePath))
                {
                    _gameApi.Maintenance = path == MaintenancePath + "on";
                    reply = "{\"maintenance\":" + (_gameApi.Maintenance ? "true" : "false") + "}";
                    outcome = reply;
                }
                else if (path == GiftsPath)
                {
                    // A shared gift link opens the app with the link's parameters (its coupon token).
                    response.RedirectLocation = "wildluckcasino://gift" + request.Url.Query;
                    status = 302;
                    reply = string.Empty;
                    outcome = "302";
                }
                else if (path.StartsWith(TrsPath))
                {
                    // The reward widget's server (RewardServer).
                    reply = _rewards.Answer(System.Web.HttpUtility.ParseQueryString(request.Url.Query), out status);
                    outcome = status.ToString();
                }
                else if (path == _featureCheckerPath)
                {
                    reply = _gameApi.AvailableFeatures(body);
                    outcome = reply;
                }
                else
                {
                    long errorCode;
                    reply = _gameApi.Answer(path.TrimStart('/'), body, out errorCode);
                    outcome = "errorCode " + errorCode;
                }

                // Compressed as the request accepts, deflate (zlib format, as HTTP means it) first.
                var accepted = request.Headers["Accept-Encoding"] ?? string.Empty;
                var encoding = accepted.Contains("deflate") ? "deflate" : accepted.Contains("gzip") ? "gzip" : null;
                _log.WriteLine("{0:HH:mm:ss.fff} {1} {2} -> {3}{4}", DateTime.Now, request.HttpMethod, path, outcome, encoding != null ? " (" + encoding + ")" : "");
                response.StatusCode = status;
                response.ContentType = package != null ? "application/zip" : "application/json";
                var bytes = package ?? Encoding.UTF8.GetBytes(reply ?? string.Empty);
                if (encoding != null)
                {
                    response.AddHeader("Content-Encoding", encoding);
                }
                using (var output = encoding == "deflate" ? new ZLibStream(response.OutputStream, CompressionLevel.Fastest)
                    : encoding == "gzip" ? new GZipStream(response.OutputStream, CompressionLevel.Fastest) : response.OutputStream)
                {
                    output.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                _log.WriteLine("{0:HH:mm:ss.fff} {1} {2} failed: {3}", DateTime.Now, request.HttpMethod, path, e);
                response.StatusCode = 500;
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                    // The client has gone.
                }
            }
        }
    }
}
