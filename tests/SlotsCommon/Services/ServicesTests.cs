/*
 * Exercises the client request stack built by ServiceRig against local HTTP servers. ServicesTests
 * starts a GameServer.Server on a free port, then checks the anonymous login flow and that
 * requests wait for ForceMakeRequests. ErrorPathTests points the rig at an ErrorCodeServer and
 * sets its code before each call, checking which exception or reply each code gives in the lobby,
 * maintenance and jackpot APIs. RequestFacadeBaseTests calls a minimal RequestFacadeBase subclass
 * with argument forms that the subclass does not declare itself. ServicesTests and ErrorPathTests
 * dispose their rig and server after each test.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ApiCommunication.Exceptions;
using Core;
using Slots.Common;
using Slots.Common.API.Model.Jackpot;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.Exceptions;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Contests.Response;
using Slots.Common.Network;
using Xunit;

namespace SlotsCommonTests.Services
{
    /// <summary>
    /// The request pipeline against the game server stand-in (stubs/GameServer) where the app's
    /// own container is not needed (tests/App runs each service family through it).
    /// Runs in the App collection: the app started there sets the static EventStream too.
    /// </summary>
    [Collection("App")]
    public class ServicesTests : IDisposable
    {
        /// <summary>
        /// The server writes to a discarding writer and draws from a Random seeded with 7, so the
        /// random sequence it is given repeats from run to run.
        /// </summary>
        private readonly GameServer.Server _server = new GameServer.Server(TextWriter.Null, new Random(7));
        private readonly ServiceRig _rig;

        public ServicesTests()
        {
            _server.Start(ServiceRig.FreePort());
            _rig = new ServiceRig(_server.BaseUrl);
        }

        public void Dispose()
        {
            // The rig goes first, so its frame loop is cancelled before the server it calls stops.
            _rig.Dispose();
            _server.Stop();
        }

        private AuthenticationFlowFacade AuthFlow(ServiceRig rig)
        {
            return new AuthenticationFlowFacade(rig.Requests, rig.Session, rig.Settings, new TestDeviceInfo(), new TestIdService(), new RecordingAggregator());
        }

        [Fact]
        public async Task NewPlayerChoosesHowToLogInAndComesBackToTheSameAccount()
        {
            var flow = AuthFlow(_rig);
            // With no stored guid, the pre-login flow asks the player to choose credentials
            // instead of logging in.
            Assert.IsType<ChooseCredentialsResult>(await flow.PreLoginFlowAsync());

            // A new guid is stored before the anonymous login, so the server reports the account
            // as new.
            _rig.Settings.AuthenticationGuid = Guid.NewGuid().ToString();
            var first = Assert.IsType<SuccessfullLoginResult>(await flow.LoginWithAsync(CredentialType.Anonymous));
            Assert.True(first.IsNewUser);
            Assert.Equal(AuthenticationState.LoggedIn, _rig.Session.AuthenticationState);
            var userId = _rig.Session.SessionInfo.userDbId;

            // The stored guid logs the next start in without asking.
            using (var again = new ServiceRig(_server.BaseUrl))
            {
                // The second rig has its own session and settings and shares only the guid, so a
                // matching userDbId shows that the account was found by that guid.
                again.Settings.AuthenticationGuid = _rig.Settings.AuthenticationGuid;
                var second = Assert.IsType<SuccessfullLoginResult>(await AuthFlow(again).PreLoginFlowAsync());
                Assert.False(second.IsNewUser);
                Assert.Equal(userId, again.Session.SessionInfo.userDbId);
            }
        }

        [Fact]
        public async Task RequestsWaitForTheFrameThatSendsThem()
        {
            using (var errors = new ErrorCodeServer())
            {
                // frames is false, so nothing sends the request until ForceMakeRequests is called
                // below.
                var rig = new ServiceRig(errors.BaseUrl, false);
                var request = new ContestService(rig.Requests).GetContestSettings();
                // After 100 milliseconds the task is still pending and the server has seen no
                // path, which shows the request was only queued.
                await Task.Delay(100);
                Assert.False(request.IsCompleted);
                Assert.Null(errors.LastPath);

                rig.Requests.ForceMakeRequests();
                // Code 0 without data is a broken reply.
                await Assert.ThrowsAsync<BadResponseException>(() => request);
                // With frames off, disposing the rig only cancels an idle token and deletes its
                // config file.
                rig.Dispose();
                Assert.Equal("/contests/get_settings.do", errors.LastPath);
            }
        }
    }

    /// <summary>
    /// The server's error codes as the request facade sees them.
    /// </summary>
    public class ErrorPathTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own server and rig, so a Code set in one test cannot carry into
        /// another.
        /// </summary>
        private readonly ErrorCodeServer _server = new ErrorCodeServer();
        private readonly ServiceRig _rig;

        public ErrorPathTests()
        {
            _rig = new ServiceRig(_server.BaseUrl);
        }

        public void Dispose()
        {
            _rig.Dispose();
            _server.Dispose();
        }

        [Fact]
        public async Task ErrorCodesBecomeTheirExceptions()
        {
            var lobby = new LobbyService(_rig.Requests, _rig.Session, new RecordingAggregator());

            // SessionExpiredCode gives a non-critical SessionLostException, while
            // PlayingAroundCode gives a critical one that keeps the code.
            _server.Code = RequestManager.SessionExpiredCode;
            Assert.False((await Assert.ThrowsAsync<SessionLostException>(() => lobby.GetUserInfoAsync())).IsCritical);
            _server.Code = RequestManager.PlayingAroundCode;
            var taken = await Assert.ThrowsAsync<SessionLostException>(() => lobby.GetUserInfoAsync());
            Assert.True(taken.IsCritical);
            Assert.Equal(RequestManager.PlayingAroundCode, taken.ErrorCode);
            _server.Code = RequestManager.MaintenanceCode;
            await Assert.ThrowsAsync<MaintenanceModeException>(() => lobby.GetUserInfoAsync());
            _server.Code = RequestManager.AccountRestoredCode;
            await Assert.ThrowsAsync<AccountRestoredOnAnotherDeviceException>(() => lobby.GetUserInfoAsync());
            // Any other code, such as -57, comes back as an ApiRequestException carrying that
            // code.
            _server.Code = -57;
            Assert.Equal(-57, (await Assert.ThrowsAsync<ApiRequestException>(() => lobby.GetUserInfoAsync())).ErrorCode);
        }

        [Fact]
        public async Task MaintenanceCheckerReadsTheServer()
        {
            var checker = new MaintenanceChecker(_rig.Requests);

            _server.Code = RequestManager.MaintenanceCode;
            Assert.True(await checker.CheckMaintenanceModeAsync());
            // Code 0 reads as no maintenance here, whereas the contests call in ServicesTests
            // throws BadResponseException on the same reply.
            _server.Code = 0;
            Assert.False(await checker.CheckMaintenanceModeAsync());
        }

        [Fact]
        public async Task NoServerMeansNoResponse()
        {
            // Nothing listens on the port FreePort just returned, so the connection fails and
            // comes back as NoResponseException.
            using (var rig = new ServiceRig("http://127.0.0.1:" + ServiceRig.FreePort() + "/"))
            {
                await Assert.ThrowsAsync<NoResponseException>(() => new LobbyService(rig.Requests, rig.Session, new RecordingAggregator()).GetUserInfoAsync());
            }
        }

        [Fact]
        public async Task JackpotKeepsItsOwnCodes()
        {
            var jackpot = new JackpotApi(_rig.Requests);

            // Turned off (36003): the caller reads the code of the ApiResponseException.
            _server.Code = 36003;
            Assert.Equal(36003, (await Assert.ThrowsAsync<ApiResponseException>(() => jackpot.CreateMinigame("token"))).ErrorCode);
            // Not found (36004) comes back as the reply, not thrown.
            _server.Code = 36004;
            var play = await jackpot.PlayMinigame("game", 1);
            Assert.False(play.IsSuccessful);
            Assert.Equal(36004, play.ErrorCode);
            // The session's codes still end the call the common way.
            _server.Code = RequestManager.SessionExpiredCode;
            await Assert.ThrowsAsync<SessionLostException>(() => jackpot.GetJackpots());
        }
    }

    /// <summary>
    /// The facade forms the app's own facade does not declare reach its methods.
    /// </summary>
    public class RequestFacadeBaseTests
    {
        public interface IContext
        {
        }

        private class Context : IContext
        {
        }

        /// <summary>
        /// Declares its own CallAndRepeatWhileFails and SafeCall, which record the context and run
        /// the task once with no retrying, so the test can see exactly which context reached them.
        /// </summary>
        private class Facade : RequestFacadeBase
        {
            public object LastContext;

            /// <summary>
            /// The token and both flags are accepted and not used.
            /// </summary>
            public Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> task, IContext viewContext,
                CancellationToken cancelToken = default(CancellationToken), bool allowCancelRepeating = true, bool useSilentReconnect = true)
            {
                LastContext = viewContext;
                return task();
            }

            public async Task<SafeCallResult<T>> SafeCall<T>(Func<Task<T>> task, IContext viewContext,
                CancellationToken cancelToken = default(CancellationToken), bool reconnectHack = false, bool useSilentReconnect = true)
            {
                LastContext = viewContext;
                // Always reports Success with the task's result; a task that throws propagates out
                // of the await instead.
                return new SafeCallResult<T> { Result = await task(), Success = true };
            }
        }

        [Fact]
        public async Task FlagsAndMissingContextReachTheFacadesMethods()
        {
            var facade = new Facade();
            var context = new Context();

            // showNetworkDialog is not a parameter of Facade's method, so this call binds through
            // RequestFacadeBase, and the context must still reach Facade, as the next line checks.
            Assert.Equal(5, await facade.CallAndRepeatWhileFails(() => Task.FromResult(5), context, CancellationToken.None, showNetworkDialog: false));
            Assert.Same(context, facade.LastContext);
            Assert.Equal("a", (await facade.SafeCall(() => Task.FromResult("a"), context, showProgressDlg: false)).Result);
            // With no context given, null reaches Facade, as the next assertion checks.
            Assert.Equal(7, (await facade.SafeCall(() => Task.FromResult(7))).Result);
            Assert.Null(facade.LastContext);
            // A call with only a token and no context still compiles and returns the task's value.
            Assert.Equal(9, await facade.CallAndRepeatWhileFails(() => Task.FromResult(9), CancellationToken.None));
        }
    }
}
