using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using BrivaRix.Android;
using BrivaRix.Android.BroadcastReceivers;
using BrivaRix.Android.Notifications;
using Xunit;

namespace AndroidTests
{
    public class PushNotificationTests
    {
        /// <summary>
        /// An application class in this assembly makes the app's manifest that of the assemblies it
        /// uses: BrivaRix.Android's GCM receiver, push service and notification receiver.
        /// </summary>
        public class PushApplication : Application
        {
        }

        /// <summary>
        /// Polls every 20 ms until a notification is active or five seconds pass, then returns what
        /// is active; on timeout that is empty, so a following Single fails rather than hangs.
        /// </summary>
        private static Notification[] WaitForNotifications(NotificationManager manager)
        {
            var clock = Stopwatch.StartNew();
            while (manager.GetActiveNotifications().Length == 0 && clock.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            return manager.GetActiveNotifications();
        }

        /// <summary>
        /// Builds a GCM receive intent for the app's package. Extras come as name, value pairs, so
        /// an odd count throws IndexOutOfRangeException on the last name.
        /// </summary>
        internal static Intent GcmMessage(params string[] extras)
        {
            var message = new Intent("com.google.android.c2dm.intent.RECEIVE").AddCategory("com.telrania.wildluckcasino");
            for (int i = 0; i < extras.Length; i += 2)
            {
                message.PutExtra(extras[i], extras[i + 1]);
            }
            return message;
        }

        [Fact]
        public void PushMessageInTheBackgroundShowsANotification()
        {
            using (var rig = new AndroidRig(typeof(PushApplication)))
            {
                Assert.NotNull(typeof(GCMBroadcastReceiver));
                var manager = (NotificationManager)rig.Context.GetSystemService(Context.NotificationService);

                // The p extra carries the message id: 31 here becomes the long messageId extra of
                // the intent that opens the game.
                rig.Context.SendBroadcast(GcmMessage("alert", "Spin now", "push_title", "Free coins", "push_description", "1000 coins are waiting", "p", "31"));

                // Single also asserts that exactly one notification was posted.
                var notification = WaitForNotifications(manager).Single();
                Assert.Equal(Resource.Drawable.PushNotificationIcon, notification.Icon);
                Assert.Equal("Free coins", notification.ContentTitle);
                Assert.Equal("1000 coins are waiting", notification.ContentText);
                Assert.Equal("Free coins", notification.ContentView.GetTextViewText(Resource.Id.customLayoutTitle));
                Assert.Equal("1000 coins are waiting", notification.ContentView.GetTextViewText(Resource.Id.customLayoutMessage));
                Assert.True(notification.Flags.HasFlag(NotificationFlags.AutoCancel));
                var open = notification.ContentIntent.Intent;
                Assert.Equal("com.telrania.wildluckcasino.WildLuckCasino", open.Component);
                Assert.Equal(31L, open.GetLongExtra("messageId", 0));
                Assert.True(open.GetBooleanExtra("OPENED_FROM_NOTIFICATION", false));
            }
        }

        [Fact]
        public void PushWithoutTitleIsTitledWithTheAppName()
        {
            using (var rig = new AndroidRig(typeof(PushApplication)))
            {
                var manager = (NotificationManager)rig.Context.GetSystemService(Context.NotificationService);

                // There is no push_title, so the title falls back to the app's name.
                rig.Context.SendBroadcast(GcmMessage("alert", "Spin now", "push_description", "Come back"));

                Assert.Equal("Wild Luck Casino", WaitForNotifications(manager).Single().ContentTitle);
            }
        }

        [Fact]
        public void PushWhileTheGameIsInTheForegroundShowsNoNotification()
        {
            using (var rig = new AndroidRig(typeof(PushApplication)))
            {
                var manager = (NotificationManager)rig.Context.GetSystemService(Context.NotificationService);
                var pushes = new Observer();
                // Priority 3 puts the observer ahead of the game's receiver in the ordered
                // broadcast, so it sees the push even though the broadcast is stopped afterwards.
                rig.Context.RegisterReceiver(pushes, new IntentFilter("com.telrania.wildluckcasino.intent.PUSH_RECEIVED") { Priority = 3 });
                // The activity's receiver (priority 2) takes the push and stops its ordered broadcast.
                var foreground = new PushInForegroundBroadcastReceiver(null);
                rig.Context.RegisterReceiver(foreground, new IntentFilter("com.telrania.wildluckcasino.intent.PUSH_RECEIVED") { Priority = 2 });

                rig.Context.SendBroadcast(GcmMessage("push_title", "In game", "push_description", "Not shown", "p", "5"));
                // Waiting here shows that the first push reached the PUSH_RECEIVED broadcast
                // before the game's receiver is removed.
                Assert.True(pushes.Received.Wait(5000));
                rig.Context.UnregisterReceiver(foreground);
                rig.Context.SendBroadcast(GcmMessage("push_title", "Later", "push_description", "Shown", "p", "6"));

                // Single with the later title shows that the first push left no notification.
                Assert.Equal("Later", WaitForNotifications(manager).Single().ContentTitle);
            }
        }

        /// <summary>
        /// Sees each push broadcast before the activity's receiver does.
        /// </summary>
        private class Observer : BroadcastReceiver
        {
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();

            public override void OnReceive(Context context, Intent intent)
            {
                Received.Set();
            }
        }
    }
}
