/*
 * Checks that the running app uploads crash reports and analytics events to a StandInServer. Each
 * test case gets a fresh server from the field initializer and disposes of it in Dispose. WaitFor
 * polls the server's recorded requests, because uploads finish some time after the call that
 * starts them. The crash test collects and sends one exception. The event test wires the event
 * stream, logs in, limits the collector to the user's id bucket and then posts ten events.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BRITEVEX.Android.Common;
using BrivaRix.Common;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.DeviceInfo;
using Slots.Common.Network;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// What the started app uploads: crash reports and analytics events, to the game server
    /// stand-in's routes where the app's dynamic config points.
    /// </summary>
    [Collection("App")]
    public class CrashAndEventUploadTests : IDisposable
    {
        private readonly StandInServer _standIn = new StandInServer();
        private readonly GameServer.Server _server;

        /// <summary>
        /// xUnit passes in the App collection's shared fixture; only the fresh StandInServer's
        /// server is kept in a field.
        /// </summary>
        public CrashAndEventUploadTests(AppFixture app)
        {
            _server = _standIn.Server;
        }

        public void Dispose()
        {
            _standIn.Dispose();
        }

        /// <summary>
        /// Polls every 50 ms for at most 100 rounds, about five seconds. On timeout it returns
        /// without error, and the assertion that follows reports the failure.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition)
        {
            for (var wait = 0; wait < 100 && !condition(); wait++)
            {
                await Task.Delay(50);
            }
        }

        [Fact]
        public async Task ACollectedCrashIsUploadedOnTheNextSend()
        {
            AndroidCrashHandler.Collect(new InvalidOperationException("reels jammed"));
            AndroidCrashHandler.SendCrashes();

            await WaitFor(() => _server.HockeyApp.Crashes.Count > 0);
            // Assert.Single also fails if the collect-and-send pair produced more than one upload,
            // and the raw report must contain the exception's message.
            Assert.Contains("reels jammed", Assert.Single(_server.HockeyApp.Crashes)["raw"]);
        }

        [Fact]
        public async Task EventsOfTheLoggedInUsersIdRangeAreSent()
        {
            // The app's own wiring of the event stream (another test of the collection replaces it).
            EventStream.Initialize(Static.Get<IDeviceInfo>(), Static.Get<GameSession>(), Static.Get<UserSettings>(),
                Static.Get<IIdService>(), Static.Get<IUriResolver>(), null, () => "0");
            // The user id modulo 100 is the bucket the collector filters on. For example, userDbId
            // 1234 gives 34, so the range becomes [34, 34] and admits only this user's
            // silent_login events.
            var id = (int)((await _standIn.LogIn(Guid.NewGuid().ToString())).SessionInfo.userDbId % 100);
            _server.Collector.UserIdRanges["silent_login"] = new[] { id, id };
            // The config is loaded after the range is set, so the event stream reads the
            // restricted range.
            await EventStream.LoadConfig();

            for (var i = 0; i < 10; i++)
            {
                EventStream.PostEvent(new SilentLoginEvent(EventStream.ElapsedTime, EventStream.UnixTimeNowString));
            }

            // Waits for at least ten events of any type and then counts only silent_login ones, so
            // other events the app posts don't affect the check.
            await WaitFor(() => _server.Collector.Events.Count >= 10);
            Assert.Equal(10, _server.Collector.Events.Count(e => (string)e["event_type"] == "silent_login"));
        }
    }
}
