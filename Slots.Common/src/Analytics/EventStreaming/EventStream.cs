using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using EventStreaming;
using EventStreaming.Utils;
using Evtero.FileSystem;
using Slots.Common.DeviceInfo;
using Slots.Common.Network;

namespace Slots.Common.Analytics.EventStreaming
{
    /// <summary>
    /// The app's analytics events go through here to the event-streaming service, which sends
    /// them to the collector its config names (until a config is loaded it keeps them).
    /// </summary>
    public static class EventStream
    {
        // Events go out every half minute, or as soon as this many wait.
        private static readonly TimeSpan DispatchPeriod = TimeSpan.FromSeconds(30);
        private const int DispatchSize = 10;

        private static readonly Stopwatch Elapsed = Stopwatch.StartNew();
        private static EventStreamingService _service;
        private static IUriResolver _uriResolver;

        /// <summary>
        /// Seconds since the app started.
        /// </summary>
        public static double ElapsedTime
        {
            get { return Elapsed.Elapsed.TotalSeconds; }
        }

        public static string UnixTimeNowString
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The engine's file system holds no writable storage, so no queue or config is cached
        /// across runs.
        /// </summary>
        public static void Initialize(IDeviceInfo deviceInfo, GameSession gameSession, UserSettings userSettings,
            IIdService idService, IUriResolver uriResolver, IFileSystem fileSystem, Func<string> trsStatus)
        {
            _uriResolver = uriResolver;
            var service = new EventStreamingService(new EventDispatcher(new EventSender(new HttpClient()), new EventModelFormatter(), null));
            service.SetVariable("client_version", deviceInfo.ApplicationVersion);
            service.SetVariable("platform", deviceInfo.PlatformType.ToString());
            service.SetVariable("device_name", deviceInfo.DeviceName);
            service.SetVariable("os_name", deviceInfo.OsName);
            service.SetVariable("os_version", deviceInfo.OsVersion);
            service.SetVariable("client_type_id", () => ((int)gameSession.ClientType).ToString(CultureInfo.InvariantCulture));
            service.SetVariable("udid", idService.GetUdid);
            service.SetVariable("guid", () => userSettings.AuthenticationGuid);
            service.SetVariable("user_id", () => gameSession.SessionInfo != null ? gameSession.SessionInfo.userDbId.ToString(CultureInfo.InvariantCulture) : null);
            service.SetVariable("session_id", () => gameSession.SessionInfo != null ? gameSession.SessionInfo.sessionId : null);
            service.SetVariable("level", () => gameSession.CurrentLevel.ToString(CultureInfo.InvariantCulture));
            service.SetVariable("trs_status", trsStatus);
            service.DispatchSize = DispatchSize;
            service.DispatchPeriod = DispatchPeriod;
            _service = service;
        }

        /// <summary>
        /// Loads the events config (retried by the service until it succeeds); none when the app
        /// ships no config address.
        /// </summary>
        public static Task LoadConfig()
        {
            var url = _uriResolver != null ? _uriResolver.GetEventStreamingUrl() : null;
            if (_service == null || string.IsNullOrEmpty(url))
            {
                return Task.CompletedTask;
            }
            return _service.Configure(url, null, () => new HttpClient());
        }

        /// <summary>
        /// The logged-in user's id, which the config's user-id ranges are checked against.
        /// </summary>
        public static void SetUserId(long userId)
        {
            var service = _service;
            if (service != null)
            {
                service.SetVariable("user_id", userId.ToString(CultureInfo.InvariantCulture));
            }
        }

        public static void PostEvent(ESEventBase e)
        {
            var service = _service;
            if (service != null)
            {
                service.SendEvent(e);
            }
        }
    }
}
