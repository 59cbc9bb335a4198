/*
 * Runs sign-in, maintenance, leaderboard, in-app, analytics, coupon, compression and Lanmeza
 * scenarios through the app started by AppFixture, whose services are fetched with Static.Get.
 * Each test gets its own StandInServer with its own log and disposes it afterwards, so the running
 * app is shared but the server is fresh. Most tests first log in a new user under a random GUID,
 * so no account state carries over from other tests. Server behaviour is switched through flags on
 * _server.Api, and assertions read both the app's results and the server's log or event collector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ApiCommunication.Network;
using BrivaRix.Common;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Managers.InApp;
using BrivaRix.Common.Managers.Leaderboard;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.Lobby.InApp;
using Lanmeza.Common;
using Lanmeza.Common.Api;
using Lanmeza.Common.Infrastructure;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Network;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Sign-in, maintenance, leaderboard, in-app messages, sharing, analytics, compression and
    /// Lanmeza contacts through the started app's services, against the game server stand-in
    /// started where the app's dynamic config points.
    /// </summary>
    [Collection("App")]
    public class AccountAndMessagesTests : IDisposable
    {
        /// <summary>
        /// The compression test searches this log for the line of the request it made.
        /// </summary>
        private readonly StringWriter _log = new StringWriter();
        private readonly StandInServer _standIn;
        private readonly GameServer.Server _server;

        /// <summary>
        /// The fixture is only taken so that xUnit starts the app before these tests run; it is not
        /// kept.
        /// </summary>
        public AccountAndMessagesTests(AppFixture app)
        {
            _standIn = new StandInServer(_log);
            _server = _standIn.Server;
        }

        public void Dispose()
        {
            _standIn.Dispose();
        }

        [Fact]
        public async Task AnOldClientIsOfferedOrMadeToUpdate()
        {
            // The app is 1.0: below the latest version the login goes on with errorCode 1 (the soft
            // update popup), below the minimum it ends in the forced update.
            _server.Api.LatestVersion = new Version(1, 2);
            // A new GUID makes each login a new user.
            var login = Assert.IsType<SuccessfullLoginResult>(await _standIn.TryLogIn(Guid.NewGuid().ToString()));
            Assert.Equal(1, login.Response.errorCode);

            // With MinVersion 1.1 above the app's 1.0, the next login ends in
            // ClientOutOfDateResult with UpdateIsRequired.
            _server.Api.MinVersion = new Version(1, 1);
            Assert.True(Assert.IsType<ClientOutOfDateResult>(await _standIn.TryLogIn(Guid.NewGuid().ToString())).UpdateIsRequired);
        }

        [Fact]
        public async Task MaintenanceKeepsTheClientInItsRecoveryUntilItEnds()
        {
            await _standIn.LogIn(Guid.NewGuid().ToString());
            var popups = new List<string>();
            // Each call on the fake screen factory is recorded by its method name, and the
            // recorded names are checked at the end.
            var screens = Fake<IScreenFactory>.Of((method, args) =>
            {
                popups.Add(method.Name);
                return null;
            });
            // Any call on the view context is taken as a popup being shown. After the first popup
            // the count is 1 and maintenance stays on; after the second it is 2 and maintenance
            // goes off.
            var view = Fake<IViewContext>.Of((method, args) =>
            {
                // The second popup is closed after the maintenance has ended.
                _server.Api.Maintenance = popups.Count < 2;
                return null;
            });
            // Built by hand from the app's own managers, with fakes for the stage manager and the
            // network connection manager.
            var facade = new RequestFacade(Fake<IStageManager>.Of((method, args) => null), screens, Static.Get<RequestManager>(),
                Static.Get<UserSettings>(), Static.Get<MaintenanceChecker>(), Fake<INetworkConnectionManager>.Of((method, args) => null));

            // Turned on only after login, so the login itself is not blocked.
            _server.Api.Maintenance = true;
            // The test expects two maintenance popups, after which GetUserInfoAsync succeeds with
            // a new user's starting balance.
            var user = await facade.CallAndRepeatWhileFails(() => Static.Get<LobbyService>().GetUserInfoAsync(), view);

            Assert.Equal(GameServer.Users.StartingCoins, user.userStatus.balance);
            Assert.Equal(new[] { "MaintenanceModePopup", "MaintenanceModePopup" }, popups);
        }

        [Fact]
        public async Task TheLeaderboardNamesThePlayers()
        {
            await _standIn.LogIn(Guid.NewGuid().ToString());
            var board = await Static.Get<LeaderboardManager>().GetLeaderboardAsync();
            // Ranked by level, placed from 1.
            Assert.Equal(board.OrderByDescending(entry => entry.Level).Select(entry => entry.Id), board.Select(entry => entry.Id));
            // Places must run 1..n in order, e.g. 1, 2, 3 for three entries.
            Assert.Equal(Enumerable.Range(1, board.Length), board.Select(entry => entry.Place));
        }

        [Fact]
        public async Task EachInAppMessageReachesItsHandler()
        {
            await _standIn.LogIn(Guid.NewGuid().ToString());
            var inApps = Static.Get<InAppManager>();
            var messages = await inApps.GetInAppsAsync();
            var handler = Static.Get<InAppMessageHandler>();
            var handled = new List<string>();
            // Each event records its name. The test expects all four to fire at least once across
            // the server's messages, whatever their order or count.
            handler.OpenPaymentPage += id => handled.Add("OpenPaymentPage");
            handler.OpenMcaPaymentPage += id => handled.Add("OpenMcaPaymentPage");
            handler.OpenInApp += id => handled.Add("OpenInApp");
            handler.GetEmailPermission += data => handled.Add("GetEmailPermission");
            foreach (var message in messages)
            {
                handler.HandleMessage(message, null);
            }
            Assert.Equal(new[] { "GetEmailPermission", "OpenInApp", "OpenMcaPaymentPage", "OpenPaymentPage" }, handled.Distinct().OrderBy(h => h));
            // The marketing area opens a message the player has.
            Assert.True(inApps.UpdateMarketingArea(messages));
            Assert.Contains(messages, m => m.messageId.ToString() == inApps.MarketingArea.actionData);
        }

        [Fact]
        public async Task ThePaymentsWritersDialogAndPageEventsReachTheCollector()
        {
            await _standIn.LogIn(Guid.NewGuid().ToString());
            // EventStream is set up from the app's own services and loads its config before a
            // writer is created.
            EventStream.Initialize(Static.Get<IDeviceInfo>(), Static.Get<GameSession>(), Static.Get<UserSettings>(), Static.Get<IIdService>(),
                Static.Get<IUriResolver>(), null, () => "0");
            await EventStream.LoadConfig();
            var writer = Static.Get<IEventStreamWritersFactory>().CreatePaymentsWriter(5);
            // Three rounds of four events post 12 in all, and the wait below needs only 10 of them
            // to arrive.
            for (var i = 0; i < 3; i++)
            {
                writer.PostMonetizationDialogImpressionEvent(null, true);
                writer.PostMonetizationDialogUserActionEvent(null, false);
                writer.PostPaymentPageImpressionEvent(null, true, false);
                writer.PostPaymentPageUserActionEvent(null, null, true, false);
            }
            // Polls up to 100 times at 50 ms, about 5 s, because events reach the collector
            // asynchronously.
            for (var wait = 0; wait < 100 && _server.Collector.Events.Count < 10; wait++)
            {
                await Task.Delay(50);
            }
            // Every one of the four event types must be among those received; other types may be
            // there too.
            Assert.Superset(new HashSet<string> { "monetization_dialog_impression", "monetization_dialog_user_action", "payment_page_impression", "payment_page_user_action" },
                new HashSet<string>(_server.Collector.Events.Select(e => (string)e["event_type"])));
        }

        [Fact]
        public async Task APromoCouponIsCollectedOnceByEachOtherPlayer()
        {
            // As SocialSharingService creates the coupon its shared link carries.
            await _standIn.LogIn(Guid.NewGuid().ToString());
            var lobby = Static.Get<LobbyService>();
            // The coupon is created from the coupon event's type id. Its own creator collecting it
            // gets UnknownCoupon.
            var coupon = await lobby.CreateCouponAsync((await lobby.CreateCouponEventAsync(SharingEvent.MegaWin)).couponTypeId, true);
            var gifts = Static.Get<GiftManager>();
            Assert.Equal(GiftCollectionResultType.UnknownCoupon, (await gifts.CollectGiftAsync(new Coupon { couponToken = coupon.coupon.couponToken })).ResultType);

            // A second login switches the app to another new user. That user collects once with
            // Success, the balance grows by the collected amount, and collecting again gives
            // AlreadyCollected.
            await _standIn.LogIn(Guid.NewGuid().ToString());
            var collected = await gifts.CollectGiftAsync(new Coupon { couponToken = coupon.coupon.couponToken });
            Assert.Equal(GiftCollectionResultType.Success, collected.ResultType);
            Assert.Equal(GameServer.Users.StartingCoins + (double)collected.Amount, (await lobby.GetUserInfoAsync()).userStatus.balance);
            Assert.Equal(GiftCollectionResultType.AlreadyCollected, (await gifts.CollectGiftAsync(new Coupon { couponToken = coupon.coupon.couponToken })).ResultType);
        }

        [Fact]
        public async Task RepliesComeCompressedWhenTheClientAcceptsThem()
        {
            await _standIn.LogIn(Guid.NewGuid().ToString());
            // As the pre-lobby reads the app's settings (http:compression_enabled).
            await Static.Get<GlobalClientSettings>().Initialize();
            // The settings object is kept so the finally block can turn compression off again.
            // Otherwise later tests in the shared app would keep it on.
            var settings = Static.Get<GlobalClientSettings>().CoreHttpSettings;
            try
            {
                Assert.Equal(GameServer.Users.StartingCoins, (await Static.Get<LobbyService>().GetUserInfoAsync()).userStatus.balance);
                // The log line names the method, its error code and deflate, which shows the reply
                // came compressed.
                Assert.Contains("get_user_info.do -> errorCode 0 (deflate)", _log.ToString());
            }
            finally
            {
                settings.IsCompressionEnabled = false;
            }
        }

        [Fact]
        public async Task SomeLanmezaContactsCanBeInvited()
        {
            // The device has no Lanmeza app to sign in through: another manager takes the token,
            // which every manager shares.
            LanmezaApi.BASE_API_URL = _server.BaseUrl + "lanmeza/";
            // A separate manager signs in with a fake communicator that returns a random token.
            // The app's own manager, fetched next, then works without signing in.
            await new LanmezaRequestManager(Fake<IAppToLanmezaCommunicator>.Of((method, args) => "token-" + Guid.NewGuid())).Authenticate();
            var lanmeza = Static.Get<ILanmezaRequestManager>();
            await lanmeza.GetMe();
            // Two contacts are invitable. Passing the first one's id yields exactly one.
            var invitable = await lanmeza.GetInvitableFriends(null);
            Assert.Equal(2, invitable.Length);
            Assert.Single(await lanmeza.GetInvitableFriends(new[] { invitable[0].Id }));
        }
    }
}
