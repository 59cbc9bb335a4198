/*
 * Checks two parts of the app's start through the shared AppFixture: reaching the pre-lobby stage,
 * and push registration followed by a foreground push that refreshes the inbox. The push test runs
 * the late initializer on the game thread through OnHost and polls the Galmeria service's device
 * tags. It then broadcasts a push message through the activity's context and waits for an
 * InboxUnreadMessagesEvent on a listener that is registered only for the test's length.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using AndroidTests;
using BrivaRix.Common;
using BrivaRix.Common.Notifications;
using Slots.Common;
using Slots.Common.Events;
using Slots.Common.Notifications;
using Xunit;

namespace AppTests
{
    [Collection("App")]
    public class AppStartTests
    {
        private readonly AppFixture _app;

        public AppStartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task TheLauncherStartsTheGameIntoThePreLobbyStage()
        {
            var entered = _app.PreLobbyEntered;
            // WhenAny returns whichever task ends first. Getting the same task back means the
            // pre-lobby was entered within 30 s.
            Assert.Same(entered, await Task.WhenAny(entered, Task.Delay(TimeSpan.FromSeconds(30))));
        }

        [Fact]
        public async Task AtStartPushRegistersAndAPushInTheForegroundRefreshesTheInbox()
        {
            var inbox = new Inbox();
            var events = Static.Get<IEventAggregator>();
            events.AddListener(inbox);
            try
            {
                // Set inside the host call, so it is only read after OnHost's task has completed.
                Context context = null;
                // As the pre-lobby stage does at start; no registration answer is sent from here.
                await _app.OnHost(host =>
                {
                    context = host.Activity;
                    Static.Get<ILateInitializer>().Initialize();
                });
                // Its initialization completed, the service syncs the device's tags: a new player's is "not_paid".
                var clock = Stopwatch.StartNew();
                // Polls every 20 ms for up to 5 s, because the tags are synced asynchronously
                // after initialization.
                while (Array.IndexOf(Com.Galmeria.GalmeriaService.DeviceTags, "not_paid") < 0 && clock.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(20);
                }
                Assert.Contains("not_paid", Com.Galmeria.GalmeriaService.DeviceTags);
                Assert.NotEmpty(((GalmeriaServiceBase)Static.Get<IGalmeriaService>()).DeviceToken);

                context.SendBroadcast(PushNotificationTests.GcmMessage("push_title", "In game", "push_description", "To the inbox", "p", "7"));
                Assert.Same(inbox.Refreshed.Task, await Task.WhenAny(inbox.Refreshed.Task, Task.Delay(5000)));
            }
            finally
            {
                // Removed in finally so the listener does not outlive the test in the shared app.
                events.RemoveListener(inbox);
            }
        }

        private class Inbox : IListener<InboxUnreadMessagesEvent>
        {
            public readonly TaskCompletionSource<int> Refreshed = new TaskCompletionSource<int>();

            public void Handle(InboxUnreadMessagesEvent message)
            {
                // TrySetResult, because more than one event may arrive; only the first completes
                // the task.
                Refreshed.TrySetResult(message.Count);
            }
        }
    }
}
