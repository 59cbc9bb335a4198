/*
 * Runs sign-in, account merging, friend gifts, maintenance retry and coupon deep links through the
 * app's static services. Each test gets a GameServer.Server started on the port of the app's base
 * path and stopped in Dispose. The tests switch the device and authentication GUIDs in
 * UserSettings to act as different devices or players, so the order of those assignments decides
 * which account each login reaches. Collaborators that would show screens are Fake proxies that
 * return null or record the called method's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ApiCommunication.Network;
using BrivaRix.Common;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.Transitions;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Exceptions;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Network;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Signing in, sessions and deep links, through the started app's container against the game server
    /// stand-in where the app's dynamic config points.
    /// </summary>
    [Collection("App")]
    public class SignInAndLinkTests : IDisposable
    {
        /// <summary>
        /// Written output is discarded, and the fixed seed gives the same random sequence on every
        /// run.
        /// </summary>
        private readonly GameServer.Server _server = new GameServer.Server(TextWriter.Null, new Random(3));
        private readonly AuthenticationFlowFacade _auth = Static.Get<AuthenticationFlowFacade>();
        private readonly UserSettings _settings = Static.Get<UserSettings>();

        public SignInAndLinkTests(AppFixture app)
        {
            // Listens on the port of the URI resolver's base path, so the app's requests reach
            // this server; a base path on port 5000 gives 5000.
            _server.Start(new Uri(Static.Get<IUriResolver>().BasePath).Port);
        }

        public void Dispose()
        {
            // xUnit disposes each test's class instance, so the server stops after every test.
            _server.Stop();
        }

        [Fact]
        public async Task SocialSignInMergesTheDeviceAccountAndAFriendsGiftArrives()
        {
            // Kept so it can be restored at the end, since later tests share the same settings.
            var device = _settings.Guid;
            var gifts = Static.Get<GiftManager>();
            // A device that played anonymously signs in as the login screen calls it.
            _settings.Guid = Guid.NewGuid().ToString();
            _settings.AuthenticationGuid = Guid.NewGuid().ToString();
            // The anonymous account's id is kept to show that the social login reaches a different
            // account.
            var anonymous = (await _auth.LoginWithAsync(CredentialType.Anonymous)).Response.sessionInfo.userDbId;
            // The Facebook login is retried through CallAndRepeatWhileFails with no view context,
            // and its result must be a MergeFlowResult.
            var merge = Assert.IsType<MergeFlowResult>(await Static.Get<RequestFacade>().CallAndRepeatWhileFails(() => _auth.LoginWithAsync(CredentialType.Facebook), null));
            Assert.Equal(AuthenticationState.Authenticated, Static.Get<GameSession>().AuthenticationState);
            Assert.NotEqual(anonymous, merge.Response.sessionInfo.userDbId);
            // After MergeAsync, an anonymous login from this device must land on the social
            // account's id.
            await _auth.MergeAsync();
            Assert.Equal(merge.Response.sessionInfo.userDbId, (await _auth.LoginWithAsync(CredentialType.Anonymous)).Response.sessionInfo.userDbId);
            // With the authentication GUID cleared, the pre-login flow must ask the user to choose
            // credentials and mark them as returning.
            _settings.AuthenticationGuid = null;
            Assert.True(Assert.IsType<ChooseCredentialsResult>(await _auth.PreLoginFlowAsync()).IsReturningUser);

            // Another device's player finds them among their friends and sends a gift, as SendGiftController does.
            var receiverDevice = _settings.Guid;
            // A new device GUID with a Facebook login becomes the sending player.
            _settings.Guid = Guid.NewGuid().ToString();
            var sender = (await _auth.LoginWithAsync(CredentialType.Facebook)).Response.sessionInfo.userSnId;
            await gifts.ReloadFriendsForGift();
            // Single throws unless exactly one friend has the merged account's social id and has
            // not yet received a gift.
            var friend = (await gifts.GetFriendsWithGiftStatusesAsync()).Single(f => f.Friend.Id == merge.SnUserInfo.Id && !f.HasReceivedGift);
            await gifts.SendGiftAsync(CouponType.Coin, friend.Friend.Id);

            // Back on the receiving device, the reloaded gifts must include one from the sender's
            // social id.
            _settings.Guid = receiverDevice;
            await _auth.LoginWithAsync(CredentialType.Facebook);
            await gifts.ReloadGifts();
            Assert.Contains(await gifts.GetGiftsAsync(), c => c.senderSnId == sender);
            _settings.Guid = device;
        }

        [Fact]
        public async Task MaintenanceEndsWhenTheServerAnswersWithALostSession()
        {
            // A session the server does not know: the maintenance check is answered with a lost session.
            Static.Get<GameSession>().SessionInfo = new SessionInfo { sessionId = "gone", userDbId = 1 };
            // Built by hand with the shared request manager, settings and maintenance checker; the
            // stage manager, screen factory and network manager are fakes that return null from
            // every call.
            var facade = new RequestFacade(Fake<IStageManager>.Of((method, args) => null), Fake<IScreenFactory>.Of((method, args) => null),
                Static.Get<RequestManager>(), _settings, Static.Get<MaintenanceChecker>(), Fake<INetworkConnectionManager>.Of((method, args) => null));
            var calls = 0;

            // The first call throws MaintenanceModeException and the second returns 42, so the
            // result proves the facade repeated the call; Task.Yield makes each call finish
            // asynchronously.
            Assert.Equal(42, await facade.CallAndRepeatWhileFails(async () =>
            {
                await Task.Yield();
                if (calls++ == 0)
                {
                    throw new MaintenanceModeException();
                }
                return 42;
            }, Fake<IViewContext>.Of((method, args) => null)));
        }

        [Fact]
        public async Task ACouponLinkCollectsTheGiftOrShowsTheError()
        {
            var lobby = Static.Get<LobbyService>();
            // Two anonymous players: the receiver's social id is taken first, then a second GUID
            // logs in as sender, creates a chips coupon and sends it, and the receiver logs in
            // again.
            _settings.AuthenticationGuid = Guid.NewGuid().ToString();
            var receiverGuid = _settings.AuthenticationGuid;
            var receiver = (await _auth.LoginWithAsync(CredentialType.Anonymous)).Response.sessionInfo.userSnId;
            _settings.AuthenticationGuid = Guid.NewGuid().ToString();
            await _auth.LoginWithAsync(CredentialType.Anonymous);
            var coupon = (await lobby.CreateCouponAsync((int)CouponType.Chips, false)).coupon;
            await lobby.SendCoupon(coupon, new[] { receiver });
            _settings.AuthenticationGuid = receiverGuid;
            await _auth.LoginWithAsync(CredentialType.Anonymous);

            // The shared link (social:gifts_url) leads to the app with the coupon's token.
            var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // Redirects are not followed, so the Location header of the gifts URL's answer is the
            // link into the app that carries the coupon token.
            var link = (await http.GetAsync(new DynamicConfig().GetValueAsString("social:gifts_url") + "coupon_token=" + coupon.couponToken)).Headers.Location;
            Static.DeeplinkingService.AppendLink(link.ToString());
            // The same token is appended a second time with the app's own scheme; one success
            // popup and then one error popup are expected, in that order.
            Static.DeeplinkingService.AppendLink("wildluckcasino://gift?coupon_token=" + coupon.couponToken);

            var popups = new List<string>();
            // Records the name of each screen factory method called; the list is locked because
            // the controller's work may call it from another thread.
            var screens = Fake<IScreenFactory>.Of((method, args) =>
            {
                lock (popups)
                {
                    popups.Add(method.Name);
                }
                return null;
            });
            // The stage answers only its Screen getter, with a fake view context, and the stage
            // manager answers only CurrentStage, with that stage.
            var stage = Fake<IStage>.Of((method, args) => method.Name == "get_Screen" ? Fake<IViewContext>.Of((m, a) => null) : null);
            var stages = Fake<IStageManager>.Of((method, args) => method.Name == "get_CurrentStage" ? stage : null);
            // The transition runs with no source stage and the fake stage as target; the popups
            // checked below come from the controller it wraps.
            new FromAnywhereToAnywhereExceptPrelobbyTransition(new DeeplinkController(stages, Static.Get<IGiftManager>(), screens))
                .OnTransition(null, stage);

            // Polls up to 100 times at 50 ms, about 5 seconds, until two popups are recorded.
            for (var wait = 0; wait < 100 && popups.Count < 2; wait++)
            {
                await Task.Delay(50);
            }
            Assert.Equal(new[] { "DeeplinkBonusPopup", "DeeplinkBonusErrorPopup" }, popups);
        }
    }
}
