/*
 * Builds a client request stack and local HTTP helpers for the service tests. ServiceRig writes a
 * temporary JSON config pointing the game server URL at the given base URL. From it, it builds a
 * DynamicConfig, a resolver, a session and in-memory settings, and chains HttpService,
 * ApiRequestManager, RequestConveyor and RequestManager. Unless told not to, a background loop
 * calls ForceMakeRequests until Dispose cancels it and deletes the config file. ErrorCodeServer
 * answers every request with a JSON body carrying its settable Code and records the requested
 * path, while the other classes return fixed device, id, storage and messaging data.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApiCommunication.API.Infra;
using ApiCommunication.API.Infra.Conveyor;
using Core.Http;
using Slots.Common;
using Slots.Common.Authentication.Model;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Network;

namespace SlotsCommonTests.Services
{
    /// <summary>
    /// The request pipeline as the app builds it (HttpService, ApiRequestManager, RequestConveyor,
    /// RequestManager) pointed by a dynamic config at a server on 127.0.0.1, with the frame loop's
    /// ForceMakeRequests run every few milliseconds.
    /// </summary>
    public sealed class ServiceRig : IDisposable
    {
        private readonly CancellationTokenSource _frames = new CancellationTokenSource();
        private readonly string _configPath;

        public ServiceRig(string baseUrl, bool frames = true)
        {
            _configPath = Path.GetTempFileName();
            // The config has a single Prod section with a servers:game_server_url key. baseUrl is
            // written into the JSON unescaped, so it must not contain quotes or backslashes.
            File.WriteAllText(_configPath, "{ \"Prod\": { \"servers:game_server_url\": \"" + baseUrl + "\" } }");
            Config = new DynamicConfig(_configPath);
            UriResolver = new TestUriResolver(Config);
            Session = new GameSession(new TestDeviceInfo());
            Settings = new UserSettings(new MemoryStorage());
            // HttpService is given a factory that creates a new HttpClient on each call.
            var conveyor = new RequestConveyor(new ApiRequestManager(new DtoFormatter(), new HttpService(() => new HttpClient()), UriResolver))
            {
                Steps = new IRequestConveyorStep[0]
            };
            Requests = new RequestManager(conveyor, Session);
            // With frames false, nothing sends queued requests until the caller runs
            // ForceMakeRequests itself, as RequestsWaitForTheFrameThatSendsThem does.
            if (!frames)
            {
                return;
            }
            // The loop runs on the thread pool and sends queued requests every 5 milliseconds
            // until Dispose cancels _frames; the task is not kept or awaited.
            Task.Run(async () =>
            {
                while (!_frames.IsCancellationRequested)
                {
                    Requests.ForceMakeRequests();
                    await Task.Delay(5);
                }
            });
        }

        public DynamicConfig Config { get; private set; }
        public IUriResolver UriResolver { get; private set; }
        public GameSession Session { get; private set; }
        public UserSettings Settings { get; private set; }
        public RequestManager Requests { get; private set; }

        public static int FreePort()
        {
            // Binding to port 0 lets the operating system pick a free loopback port. The listener
            // stops before the port is returned, so the port is known to be free only at the
            // moment of the call.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // After Cancel, the loop exits at its next check, within about one 5-millisecond
            // delay, and the temporary config file is then removed.
            _frames.Cancel();
            File.Delete(_configPath);
        }

        /// <summary>
        /// Keeps the base resolver's paths from the config and adds only the payment callback,
        /// under BasePath.
        /// </summary>
        private class TestUriResolver : RequestUriResolverBase
        {
            public TestUriResolver(DynamicConfig config) : base(config)
            {
            }

            public override string GetPaymentCallbackUri()
            {
                return BasePath + "payments/callback.do";
            }
        }
    }

    /// <summary>
    /// Returns the same fixed device values on every call.
    /// </summary>
    public class TestDeviceInfo : IDeviceInfo
    {
        public string ApplicationVersion { get { return "1.0.0"; } }
        public ClientType StandaloneClientType { get { return ClientType.LantavexDroid; } }
        public ClientType SocialNetworkClientType { get { return ClientType.GooglePlus; } }
        public PlatformType PlatformType { get { return PlatformType.Android; } }
        public DeviceType ResourcesDeviceType { get { return DeviceType.Phone; } }
        public string DeviceName { get { return "test"; } }
        public string MacAddress { get { return "00:00:00:00:00:00"; } }
        public string OsName { get { return "Android"; } }
        public string OsVersion { get { return "13"; } }
        public string GetAdvertisingId() { return "ad"; }
    }

    public class TestIdService : IIdService
    {
        /// <summary>
        /// Fills only udid, with the value from GetUdid.
        /// </summary>
        public void InitializeAuthRequest(InstallationTrackingParametersRequestPart request)
        {
            request.udid = GetUdid();
        }

        public string GetUdid() { return "udid-1"; }
        public string GetNativeUdid() { return "native-1"; }
    }

    /// <summary>
    /// Keeps every message sent, synchronous or asynchronous, in order in Messages and ignores
    /// listeners. Asynchronous sends are recorded at once on the caller's thread.
    /// </summary>
    public class RecordingAggregator : IEventAggregator
    {
        public readonly System.Collections.Generic.List<object> Messages = new System.Collections.Generic.List<object>();

        public void AddListener(object listener) { }
        public void AddListener(object listener, bool holdStrongReference) { }
        public void RemoveListener(object listener) { }
        public void SendMessage(object message) { Messages.Add(message); }
        /// <summary>
        /// The generic forms send a new default-constructed T through the same path.
        /// </summary>
        public void SendMessage<T>() where T : new() { SendMessage(new T()); }
        public void SendMessageAsync(object message) { SendMessage(message); }
        public void SendMessageAsync(object message, Func<Action, Task> marshal) { SendMessage(message); }
        public void SendMessageAsync<T>() where T : new() { SendMessage(new T()); }
    }

    public class MemoryStorage : IKeyValueStorage
    {
        private readonly System.Collections.Generic.Dictionary<string, object> _values = new System.Collections.Generic.Dictionary<string, object>();

        /// <summary>
        /// Casts the stored object to T. A key read with a different type than it was stored with
        /// throws InvalidCastException, and a missing key returns defaultValue.
        /// </summary>
        public T Get<T>(string key, T defaultValue = default(T))
        {
            object value;
            return _values.TryGetValue(key, out value) ? (T)value : defaultValue;
        }

        public void Put<T>(string key, T value) { _values[key] = value; }
        public bool Contains(string key) { return _values.ContainsKey(key); }
        public void Remove(string key) { _values.Remove(key); }
        public void Clear() { _values.Clear(); }
    }

    /// <summary>
    /// A server on 127.0.0.1 whose every reply is {"errorCode": code, "data": null} with the code
    /// the test sets; the error paths are driven by it.
    /// </summary>
    public sealed class ErrorCodeServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public ErrorCodeServer()
        {
            // HttpListener prefixes must end in a slash; the port comes from FreePort.
            BaseUrl = "http://127.0.0.1:" + ServiceRig.FreePort() + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(async () =>
            {
                // Serves one request at a time until the listener stops. GetContextAsync throws
                // once Close is called, and the catch then ends the loop.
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
                    // Holds the absolute path of the last request only, without its query string.
                    LastPath = context.Request.Url.AbsolutePath;
                    // Code is read on each request, so a test can change it between calls; for
                    // example, code 36003 gives {"errorCode":36003,"data":null}.
                    var bytes = Encoding.UTF8.GetBytes("{\"errorCode\":" + Code + ",\"data\":null}");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // No status code is set, so the reply goes out with HttpListener's default of
                    // 200.
                    context.Response.Close();
                }
            });
        }

        public string BaseUrl { get; private set; }
        public long Code { get; set; }
        public string LastPath { get; private set; }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
