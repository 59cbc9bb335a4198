/*
 * Drives the lobby's jackpot, deposit box, contests, bonus reminders, in-app messages and gifts
 * through the services the started app registers, read back through Static.Get. Each test case
 * uses its own StandInServer and a freshly logged-in user. Where a screen would take part, the
 * tests hand in Fake proxies for stages, stage managers, notification processors or social
 * services and record what reaches them. Some tests also build a child lifetime scope that
 * registers replaced pieces. Many steps end with an empty action awaited on the game thread
 * through Dispatch, so earlier queued work has run before the assertions read its result.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidHost;
using Autofac;
using BrivaRix.Common;
using BrivaRix.Common.Bonuses;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Managers.DepositBox;
using BrivaRix.Common.Managers.InApp;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Notifications;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.Jackpot;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.Lobby.InApp;
using Plugin.Common.Slot.Events;
using Slots.Common;
using Slots.Common.API.Model.Jackpot;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using Slots.Common.Events.Jackpot;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Network;
using Slots.Common.Notifications;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.RemoteAssets;
using Slots.Android.Notifications;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// The lobby's jobs (jackpot, contests, bonuses, gifts, in-app messages) as the started app's
    /// container wires them, against the game server stand-in. The screens themselves can't open
    /// (no scene files are shipped).
    /// </summary>
    [Collection("App")]
    public class LobbyJobsTests
    {
        /// <summary>
        /// Kept so the activity test can reach the Android host through OnHost.
        /// </summary>
        private readonly AppFixture _app;

        public LobbyJobsTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// The provider built from the fetched jackpots must report active pools and a positive
        /// prize for the first machine. Re-initializing it with null must stop that same machine
        /// from counting as a jackpot machine.
        /// </summary>
        [Fact]
        public async Task JackpotPoolsAreReadLiveAndNoDataMeansNoJackpotMachine()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                var jackpots = new JackpotDataProvider();
                jackpots.Initialize(await Static.Get<JackpotApi>().GetJackpots());
                // Index 0 requires the server to return at least one jackpot machine; an empty
                // list throws here.
                var machine = jackpots.GetMachineIds()[0];

                Assert.All(jackpots.GetJackpotPoolsByMachineId(machine), pool => Assert.Equal(PoolStatus.Active, pool.Status));
                Assert.True(jackpots.GetPoolPrizeForMachine(machine) > 0);

                // As when the jackpot request fails or the feature is off (JackpotController).
                jackpots.Initialize(null);
                Assert.False(jackpots.IsMachineWithJackpot(machine));
            }
        }

        /// <summary>
        /// Feature statuses and the games list are loaded before InitFeatures and UpdateFeatures.
        /// The test then waits up to 200 rounds of 20 ms, about four seconds, for both packages to
        /// be valid on disk.
        /// </summary>
        [Fact]
        public async Task FeaturePackagesDownloadSoAJackpotMachineGoesToEligibilityAndTheDepositBoxFills()
        {
            using (var server = new StandInServer())
            {
                var session = await server.LogIn(Guid.NewGuid().ToString());
                await Static.Get<FeaturesChecker>().LoadFeatureStatuses();
                Static.Get<PluginsManager>().SetGamesInfo(await Static.Get<LobbyService>().GetGamesInfoAsync());
                // As the pre-lobby starts them after its preload.
                var packages = Static.Get<DownloadAssetsController>();
                Static.Get<FeaturesUpdater>().InitFeatures();
                Static.Get<FeaturesUpdater>().UpdateFeatures();
                Func<bool> downloaded = () => packages.IsLocalFileValid("jackpot.zip") && packages.IsLocalFileValid("deposit_box.zip");
                for (var wait = 0; wait < 200 && !downloaded(); wait++)
                {
                    await Task.Delay(20);
                }
                // Checked once more after the loop, so a timeout fails the test instead of passing
                // unnoticed.
                Assert.True(downloaded());

                // The top panel starts the box with its widget (in its scene, not shipped); spins fill it
                // and take the player to the next level.
                var box = Static.Get<DepositBoxController>();
                // The widget argument is null because its scene doesn't ship; both flags are
                // passed as false.
                box.Initialize(null, false, false);
                var games = Static.Get<GameService>();
                var start = await games.StartGameAsync(1, 21);
                SpinGameResponse spin;
                // The loop has no cap: it ends only when a spin response carries rewards.
                do
                {
                    spin = await games.SpinAsync<SpinGameResponse>(start.linesCount, start.availableBets[0].id, (int)start.availableBets[0].value, 1, 21, null);
                }
                while (spin.rewards == null);
                await Static.Get<LobbyService>().GetUserInfoAsync();
                // Awaiting an empty action on the game thread after refreshing user info lets work
                // queued there earlier run before the box is read.
                await Static.Get<Dispatch>().ToGameThreadAsync(() => { });
                Assert.True(box.IsFeatureReady);
                Assert.True(spin.depositBoxBalance > 0);
                // The box's balance must equal exactly the deposit box balance reported by the
                // last spin.
                Assert.Equal(spin.depositBoxBalance, box.Balance);

                // A click on a jackpot machine the player has reached shows its eligibility step on
                // the current stage (a stand-in here: the step's screen has no scene).
                object shown = null;
                // Keeps the first argument of the latest ShowSubStage call; every other member
                // returns its default.
                var stage = Fake<IStage>.Of((method, args) =>
                {
                    shown = method.Name == "ShowSubStage" ? args[0] : shown;
                    return null;
                });
                // The child scope registers JackpotController afresh together with the fake stage
                // manager. The controller resolved from it therefore sees the fake stage, while
                // the app's own registrations stay as they are.
                using (var scope = Static.Get<ILifetimeScope>().BeginLifetimeScope(b =>
                {
                    b.RegisterType<JackpotController>();
                    // Only the CurrentStage getter answers; every other stage manager call returns
                    // null or a default.
                    b.RegisterInstance(Fake<IStageManager>.Of((method, args) => method.Name == "get_CurrentStage" ? stage : null));
                }))
                {
                    var jackpot = scope.Resolve<JackpotController>();
                    // RunContinuationsAsynchronously keeps the awaiting test from continuing
                    // inline inside the controller's event raise.
                    var updated = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    jackpot.JackpotUpdated += () => updated.TrySetResult(true);
                    jackpot.Initialize();
                    // WaitAsync throws a TimeoutException if JackpotUpdated hasn't fired within
                    // ten seconds.
                    await updated.Task.WaitAsync(TimeSpan.FromSeconds(10));
                    // Takes the first jackpot machine that PluginsManager doesn't report as
                    // locked.
                    var machine = jackpot.JackpotDataProvider.GetMachineIds().First(m => !Static.Get<PluginsManager>().IsLocked(m));
                    await jackpot.TryToShowEligibility(machine, session.UserLevel.level);
                    Assert.IsType<EligibilitySubStage>(shown);
                }
            }
        }

        /// <summary>
        /// The fake API's calls return a task that never completes, so the first create request
        /// stays pending when the second stop event arrives. A count of one shows that the second
        /// event started no further create.
        /// </summary>
        [Fact]
        public async Task AJackpotSpinsTokenCreatesOneMiniGameThoughBothStopEventsAskForIt()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                await Static.Get<FeaturesChecker>().LoadFeatureStatuses();
                var packages = Static.Get<DownloadAssetsController>();
                Static.Get<FeaturesUpdater>().InitFeatures();
                Static.Get<FeaturesUpdater>().UpdateFeatures();
                for (var wait = 0; wait < 200 && !packages.IsLocalFileValid("jackpot.zip"); wait++)
                {
                    await Task.Delay(20);
                }
                // Unlike the deposit box test, nothing checks the download after the loop, so a
                // timeout shows up as this assertion failing.
                Assert.True(Static.Get<JackpotController>().FeatureEnabledAndReady());

                // The reels' Stop and the slot's SlotStoppedEvent both follow the spin; the create
                // call is still pending when the second one comes.
                var creates = 0;
                var api = Fake<IJackpotMinigameApi>.Of((method, args) =>
                {
                    // Counts every call on the fake API, not only creates, so any extra request
                    // also breaks the assertion.
                    creates++;
                    return new TaskCompletionSource<JackpotCreateMinigameResponse>().Task;
                });
                // Only the jackpot controller, the fake API and an event aggregator whose every
                // call returns null are given; the other six arguments are null.
                var minigames = new JackpotMiniGameController(Static.Get<JackpotController>(), api, null, null, null,
                    Fake<IEventAggregator>.Of((method, args) => null), null, null, null);
                // The spin response comes first, because it hands over the token that the two stop
                // events then ask to turn into a mini game.
                minigames.Handle(new SpinResponseEvent(new SpinGameResponse { jackpotToken = "token" }));
                minigames.Handle(new ReelsEvents.Stop());
                minigames.Handle(new SlotEvents.SlotStoppedEvent());
                Assert.Equal(1, creates);
            }
        }

        /// <summary>
        /// Two GetWinHistoryAsync calls under one login must return the same object. After a second
        /// login the manager must fetch again, so the reference differs.
        /// </summary>
        [Fact]
        public async Task ContestsForgetThePreviousPlayerOnANewLogin()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                var contests = Static.Get<IContestsManager>();
                var history = await contests.GetWinHistoryAsync();
                Assert.Same(history, await contests.GetWinHistoryAsync());

                await server.LogIn(Guid.NewGuid().ToString());
                Assert.NotSame(history, await contests.GetWinHistoryAsync());
            }
        }

        /// <summary>
        /// MgapBonus is resolved before the user info loads so that it exists to receive it. A null
        /// mgapInfo afterwards shows that it received the data and dropped it.
        /// </summary>
        [Fact]
        public async Task LoadedUserInfoReachesItsListeners()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());

                // MgapBonus queues the user info's mini games after purchase and then drops them.
                Static.Get<MgapBonus>();
                var info = await Static.Get<LobbyService>().GetUserInfoAsync();
                await Static.Get<Dispatch>().ToGameThreadAsync(() => { });
                Assert.Null(info.userInfo.mgapInfo);
            }
        }

        /// <summary>
        /// The scheduler listens only for this test and is removed in finally, so a failed
        /// assertion doesn't leave it reacting to later tests' events.
        /// </summary>
        [Fact]
        public async Task HourlyBonusReminderIsSetFromTheCollectedAndLoadedBonus()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                var events = Static.Get<IEventAggregator>();
                var dispatch = Static.Get<Dispatch>();

                // The reminder is set for when the hourly bonus is due again, and sent once the
                // game is paused.
                var scheduled = TimeSpan.Zero;
                // Records the second argument, the delay, of each ScheduleNotification call; other
                // calls return defaults.
                var processor = Fake<INotificationProcessor>.Of((method, args) =>
                {
                    if (method.Name == "ScheduleNotification")
                    {
                        scheduled = (TimeSpan)args[1];
                    }
                    return null;
                });
                var scheduler = new LocalNotificationsScheduler(Static.Get<UserSettings>(), processor, Static.Get<FeaturesChecker>());
                events.AddListener(scheduler);
                try
                {
                    await Static.Get<FeaturesChecker>().LoadFeatureStatuses();
                    var bonuses = Static.Get<BonusService>();
                    // SPECIAL_BONUS is the type this test treats as the hourly bonus; First throws
                    // if the user has none.
                    var hourly = (await bonuses.GetUserBonusesAsync()).userBonuses.First(b => b.bonusType == "SPECIAL_BONUS");
                    await bonuses.CollectUserBonusAsync(hourly.bonusId);
                    await dispatch.ToGameThreadAsync(() => events.SendMessage(new GamePausedEvent()));
                    // The 59 to 60 minute window leaves room for the time that passes between
                    // collection and the pause event.
                    Assert.InRange(scheduled, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));

                    // Resets the delay and repeats with only a bonus load and no collect. The
                    // reminder must also be set from loaded bonus data.
                    scheduled = TimeSpan.Zero;
                    await bonuses.GetUserBonusesAsync();
                    await dispatch.ToGameThreadAsync(() => events.SendMessage(new GamePausedEvent()));
                    Assert.InRange(scheduled, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));
                }
                finally
                {
                    events.RemoveListener(scheduler);
                }
            }
        }

        /// <summary>
        /// Pauses and resumes the real activity on the host and reads the reminder's pending intent
        /// after each step.
        /// </summary>
        [Fact]
        public async Task PausingTheActivitySchedulesTheBonusReminderAndResumingCancelsIt()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                await Static.Get<FeaturesChecker>().LoadFeatureStatuses();
                var bonuses = Static.Get<BonusService>();
                await bonuses.CollectUserBonusAsync((await bonuses.GetUserBonusesAsync()).userBonuses.First(b => b.bonusType == "SPECIAL_BONUS").bonusId);
                var dispatch = Static.Get<Dispatch>();
                await dispatch.ToGameThreadAsync(() => { });

                // What the alarm holds: the reminder's pending intent, with its message while it is
                // scheduled and without once it is cancelled (AndroidNotificationProcessor).
                Func<Host, Bundle> reminder = host => PendingIntent.GetService(host.Activity, AndroidNotificationProcessor.LocalNotificationId,
                    new Intent(host.Activity, typeof(ReminderService)), 0).Intent.Extras;
                // Instrumentation calls the activity's lifecycle methods directly, as the system
                // would on pause and resume.
                var instrumentation = new Instrumentation();
                Bundle paused = null;
                Bundle resumed = null;
                await _app.OnHost(host =>
                {
                    instrumentation.CallActivityOnPause(host.Activity);
                    paused = reminder(host);
                });
                await _app.OnHost(host => instrumentation.CallActivityOnResume(host.Activity));
                // Lets the game thread finish its queued work after resume before the alarm's
                // intent is read again.
                await dispatch.ToGameThreadAsync(() => { });
                await _app.OnHost(host => resumed = reminder(host));

                // The paused bundle carries the reminder's title. Once resumed, the extras read
                // back as null.
                Assert.Equal("Collect Your Bonus", paused.GetString("Title"));
                Assert.Null(resumed);
            }
        }

        /// <summary>
        /// Builds a child scope in which the lobby stage and a per-scope InAppManager share the
        /// app's message handler. A second-message action must load a site-builder marketing area,
        /// and an MCA offer's tap must throw from inside LobbyStage.OpenPaymentPage.
        /// </summary>
        [Fact]
        public async Task ASecondMessageReloadsTheInAppsAndAnMcaOfferOpensThePaymentPage()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                var handler = Static.Get<InAppMessageHandler>();
                // Registering the shared handler into the scope gives the LobbyStage and
                // InAppManager resolved from it the same instance the test calls.
                var scope = Static.Get<ILifetimeScope>().BeginLifetimeScope(b =>
                {
                    b.RegisterInstance(handler);
                    b.RegisterType<InAppManager>().InstancePerLifetimeScope();
                });
                scope.Resolve<LobbyStage>();
                var inApps = scope.Resolve<InAppManager>();
                var messages = (await Static.Get<LobbyService>().GetInAppMessagesAsync()).messages;

                handler.HandleMessage(messages.Single(m => m.Action == MessageItem.MessageAction.SecondMessage), null);
                // Polls up to 100 times at 50 ms intervals. If it times out, MarketingArea stays
                // null and the next line throws a NullReferenceException.
                for (var i = 0; i < 100 && inApps.MarketingArea == null; i++)
                {
                    await Task.Delay(50);
                }
                Assert.Equal(MessageItem.MessageType.SITE_BUILDER, inApps.MarketingArea.Type);

                // The payment page opens from the top panel, which only a loaded lobby has (no scene
                // files are shipped): the tap reaches the lobby's OpenPaymentPage and stops there.
                var mca = Record.Exception(() => handler.HandleMessage(messages.Single(m => m.Type == MessageItem.MessageType.MCAMarketing), null));
                // Record.Exception captures the throw instead of failing the test. The exception's
                // stack trace must include a LobbyStage.OpenPaymentPage frame.
                Assert.Contains(new StackTrace(mca).GetFrames(), f => f.GetMethod().DeclaringType == typeof(LobbyStage) && f.GetMethod().Name == "OpenPaymentPage");
            }
        }

        /// <summary>
        /// A receiver logs in through a fake social service. A second user, listed as the
        /// receiver's friend, sends a coin gift and a free-spin gift. After the receiver logs in
        /// again, the gifts must arrive mapped to their shown types, and collecting the first one's
        /// coupon through an in-app message must raise the balance by its value.
        /// </summary>
        [Fact]
        public async Task GiftsFromTheFriendsScreenArriveAsShownTypesAndAnInAppCouponIsCollected()
        {
            using (var server = new StandInServer())
            {
                // The receiver signs in with a social network (none is wired in here) where the sender is a friend.
                var receiverSnUser = new SocialNetworkUserInfo { Id = "sn-" + Guid.NewGuid().ToString("N") };
                // Stays null until the sender has logged in; the fake reads it on every GetFriends
                // call, so the friend list names the sender only after that.
                string sender = null;
                // Login returns the receiver's social user, and GetFriends returns one friend with
                // the current sender's id. Every other call returns null.
                var social = Fake<ISocialService>.Of((method, args) => method.Name == "Login" ? receiverSnUser
                    : method.Name == "GetFriends" ? new[] { new SocialNetworkFriend(null) { Id = sender } } : (object)null);
                // A separate facade built from the app's services but with the fake social
                // service, so this login goes through the social path.
                var auth = new AuthenticationFlowFacade(Static.Get<RequestManager>(), Static.Get<GameSession>(), Static.Get<UserSettings>(),
                    Static.Get<IDeviceInfo>(), Static.Get<IIdService>(), Static.Get<IEventAggregator>(), social);
                // The receiver logs in first to get a social id. The StandInServer login that
                // follows switches the session to the sender, whose gifts then go to that id.
                var receiver = (await auth.LoginWithAsync(CredentialType.Facebook)).Response.sessionInfo.userSnId;
                sender = (await server.LogIn(Guid.NewGuid().ToString())).SessionInfo.userSnId;
                // As FriendsSubStage sends them.
                await Static.Get<IGiftManager>().SendGiftAsync(CouponType.Coin, receiver);
                await Static.Get<IGiftManager>().SendGiftAsync(CouponType.FreeSpin, receiver);

                // Logging the receiver in again makes the gift reads that follow run as the
                // receiver.
                await auth.LoginWithAsync(CredentialType.Facebook);
                var lobby = Static.Get<LobbyService>();
                // A new GiftManager is given the fake social service, so its friend lookups
                // include the sender.
                var inbox = await new GiftManager(Static.Get<UserSettings>(), lobby, social, Static.Get<BonusService>(), Static.Get<GameSession>()).GetGiftsAsync();
                // The sent types arrive mapped, in sending order: the coin gift as Chips and the
                // free-spin gift as Mini_Games.
                Assert.Equal(new[] { (int)CouponType.Chips, (int)CouponType.Mini_Games }, inbox.Select(c => c.giftTypeId));

                // The lobby collects the coupon an in-app message gives when it is tapped.
                var handler = Static.Get<InAppMessageHandler>();
                Static.Get<ILifetimeScope>().BeginLifetimeScope(b => b.RegisterInstance(handler)).Resolve<LobbyStage>();
                var balance = (await lobby.GetUserInfoAsync()).userStatus.balance;
                // The GetCoupon action carries the first gift's coupon token as its action data.
                handler.HandleMessage(new MessageItem { Action = MessageItem.MessageAction.GetCoupon, actionData = inbox[0].couponToken }, null);
                // The gift value is a string parsed as a number and added to the old balance; for
                // example, 1000 plus "500" gives 1500.
                var expected = balance + long.Parse(inbox[0].giftTypeValue);
                // Re-reads the balance up to 100 times with 50 ms pauses, because collection can
                // finish after HandleMessage returns.
                for (var i = 0; i < 100 && balance != expected; i++)
                {
                    await Task.Delay(50);
                    balance = (await lobby.GetUserInfoAsync()).userStatus.balance;
                }
                Assert.Equal(expected, balance);
            }
        }
    }
}
