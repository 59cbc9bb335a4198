using System;
using System.Collections.Generic;
using System.IO;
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
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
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
        private readonly GameServer.Server _server = new GameServer.Server(TextWriter.Null, new Random(3));
        private readonly AuthenticationFlowFacade _auth = Static.Get<AuthenticationFlowFacade>();
        private readonly UserSettings _settings = Static.Get<UserSettings>();

        public SignInAndLinkTests(AppFixture app)
        {
            _server.Start(new Uri(Static.Get<IUriResolver>().BasePath).Port);
        }

        public void Dispose()
        {
            _server.Stop();
        }

        [Fact]
        public async Task SocialSignInThatNobodyAnswersLeadsBackToTheCredentialsPrompt()
        {
            // As the pre-lobby's forced social login calls it: its AuthenticationFlowException catch
            // leaves the player at the credentials prompt.
            var error = await Assert.ThrowsAsync<AuthenticationFlowException>(() =>
                Static.Get<RequestFacade>().CallAndRepeatWhileFails(() => _auth.LoginWithAsync(CredentialType.Facebook), null));
            Assert.Equal("Not signed in to a social network", error.Message);

            _settings.AuthenticationGuid = null;
            _settings.SocialNetworkUserInfo = new SocialNetworkUserInfo { Id = "sn-1", FirstName = "Ann" };
            Assert.True(Assert.IsType<ChooseCredentialsResult>(await _auth.PreLoginFlowAsync()).IsReturningUser);
            _settings.SocialNetworkUserInfo = null;
        }

        [Fact]
        public async Task SocialSignInOffersTheDeviceAccountToMerge()
        {
            _settings.AuthenticationGuid = Guid.NewGuid().ToString();
            var device = (await _auth.LoginWithAsync(CredentialType.Anonymous)).Response.sessionInfo.userDbId;
            var signedIn = Fake<ISocialService>.Of((method, args) =>
                method.Name == "Login" ? new SocialNetworkUserInfo { Id = "sn-" + Guid.NewGuid().ToString("N"), FirstName = "Ann" } : null);
            var auth = new AuthenticationFlowFacade(Static.Get<RequestManager>(), Static.Get<GameSession>(), _settings,
                Static.Get<IDeviceInfo>(), Static.Get<IIdService>(), Static.Get<IEventAggregator>(), signedIn);

            var merge = Assert.IsType<MergeFlowResult>(await auth.LoginWithAsync(CredentialType.Facebook));
            Assert.NotEqual(device, merge.Response.sessionInfo.userDbId);
            await auth.MergeAsync();
            Assert.Equal(merge.Response.sessionInfo.userDbId, (await _auth.LoginWithAsync(CredentialType.Anonymous)).Response.sessionInfo.userDbId);
        }

        [Fact]
        public async Task MaintenanceEndsWhenTheServerAnswersWithALostSession()
        {
            // A session the server does not know: the maintenance check is answered with a lost session.
            Static.Get<GameSession>().SessionInfo = new SessionInfo { sessionId = "gone", userDbId = 1 };
            var facade = new RequestFacade(Fake<IStageManager>.Of((method, args) => null), Fake<IScreenFactory>.Of((method, args) => null),
                Static.Get<RequestManager>(), _settings, Static.Get<MaintenanceChecker>(), Fake<INetworkConnectionManager>.Of((method, args) => null));
            var calls = 0;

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
            var link = (await http.GetAsync(new DynamicConfig().GetValueAsString("social:gifts_url") + "coupon_token=" + coupon.couponToken)).Headers.Location;
            Static.DeeplinkingService.AppendLink(link.ToString());
            Static.DeeplinkingService.AppendLink("wildluckcasino://gift?coupon_token=" + coupon.couponToken);

            var popups = new List<string>();
            var screens = Fake<IScreenFactory>.Of((method, args) =>
            {
                lock (popups)
                {
                    popups.Add(method.Name);
                }
                return null;
            });
            var stage = Fake<IStage>.Of((method, args) => method.Name == "get_Screen" ? Fake<IViewContext>.Of((m, a) => null) : null);
            var stages = Fake<IStageManager>.Of((method, args) => method.Name == "get_CurrentStage" ? stage : null);
            new FromAnywhereToAnywhereExceptPrelobbyTransition(new DeeplinkController(stages, Static.Get<IGiftManager>(), screens))
                .OnTransition(null, stage);

            for (var wait = 0; wait < 100 && popups.Count < 2; wait++)
            {
                await Task.Delay(50);
            }
            Assert.Equal(new[] { "DeeplinkBonusPopup", "DeeplinkBonusErrorPopup" }, popups);
        }
    }
}
