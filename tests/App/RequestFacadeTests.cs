/*
 * Exercises RequestFacade's recovery of failed calls without the app. A ServiceRig points at an
 * ErrorCodeServer. Fakes record which popup method the screen factory was asked for, answer
 * ShowModal from a per-popup table, count ReloadGame calls and report a chosen connection type.
 * Failing builds calls that throw the given exceptions in turn and then return 42, counting
 * attempts in _calls, which the tests reset between scenarios.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiCommunication.Network;
using BrivaRix.Common;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.Plugin;
using Core;
using Core.Network;
using Slots.Common.Exceptions;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;
using SlotsCommonTests.Services;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// The request facade's recovery of failed calls: the popups it asks the screen factory for, the
    /// player's answers (given per popup), the reload of the game and the retries.
    /// </summary>
    public class RequestFacadeTests : IDisposable
    {
        private readonly ErrorCodeServer _server = new ErrorCodeServer();
        private readonly ServiceRig _rig;
        /// <summary>
        /// Names of the screen factory methods in call order. The last one chooses which answer
        /// ShowModal returns.
        /// </summary>
        private readonly List<string> _popups = new List<string>();
        /// <summary>
        /// Keyed by screen factory method name; a popup without an entry makes ShowModal return
        /// null.
        /// </summary>
        private readonly Dictionary<string, Func<object>> _answers = new Dictionary<string, Func<object>>();
        private readonly IViewContext _view;
        private NetworkConnection _connection = NetworkConnection.Cellular;
        private int _reloads;
        private int _calls;

        public RequestFacadeTests()
        {
            _rig = new ServiceRig(_server.BaseUrl);
            _view = Fake<IViewContext>.Of((method, args) =>
            {
                Func<object> answer;
                // Expects a screen factory call to have happened first, since Last throws on an
                // empty list.
                return method.Name == "ShowModal" && _answers.TryGetValue(_popups.Last(), out answer) ? answer() : null;
            });
        }

        public void Dispose()
        {
            _rig.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// Each call builds new fakes, but they all write to the same fields, so counts add up
        /// across facades within one test.
        /// </summary>
        private RequestFacade Facade()
        {
            var screens = Fake<IScreenFactory>.Of((method, args) =>
            {
                _popups.Add(method.Name);
                return null;
            });
            var stages = Fake<IStageManager>.Of((method, args) =>
            {
                _reloads += method.Name == "ReloadGame" ? 1 : 0;
                return null;
            });
            var network = Fake<INetworkConnectionManager>.Of((method, args) => method.Name == "get_ConnectionType" ? _connection : null);
            return new RequestFacade(stages, screens, _rig.Requests, _rig.Settings, new MaintenanceChecker(_rig.Requests), network);
        }

        /// <summary>
        /// A call that fails with the given exceptions one after another, then answers 42.
        /// </summary>
        private Func<Task<int>> Failing(params Exception[] failures)
        {
            return async () =>
            {
                await Task.Yield();
                // With three failures, calls one to three throw failures[0] to failures[2] and
                // call four returns 42.
                if (_calls++ < failures.Length)
                {
                    throw failures[_calls - 1];
                }
                return 42;
            };
        }

        /// <summary>
        /// Three network failures take four calls and one popup: a silent retry, an asked retry,
        /// another silent retry, then success. Then answering Close at the asked retry cancels
        /// after two calls, adding a second popup entry.
        /// </summary>
        [Fact]
        public async Task NetworkFailuresAlternateASilentRetryAndAnAskedOne()
        {
            var facade = Facade();
            _answers["SomethingWentWrong"] = () => ReconnectPopupResult.Reconnect;

            var fail = new NoResponseException("down");
            Assert.Equal(42, await facade.CallAndRepeatWhileFails(Failing(fail, fail, fail), _view));
            Assert.Equal(4, _calls);
            Assert.Equal(new[] { "SomethingWentWrong" }, _popups);

            // A success starts the next failure silent again; closing the popup ends the call.
            _calls = 0;
            _answers["SomethingWentWrong"] = () => ReconnectPopupResult.Close;
            await Assert.ThrowsAsync<RetryingCanceledException>(() => facade.CallAndRepeatWhileFails(Failing(fail, fail, fail), _view));
            Assert.Equal(2, _calls);
            Assert.Equal(2, _popups.Count);
        }

        [Fact]
        public async Task OnWiFiTheNoInternetPopupAsksAndOnlyAForcedCallIgnoresARefusal()
        {
            var facade = Facade();
            // Reporting WiFi makes the facade ask through the no-internet popup.
            _connection = NetworkConnection.WiFi;
            _answers["NoInternetConnectionPopup"] = () => false;
            var fail = new NoResponseException("down");

            // Refusing the popup cancels the call, and only that one popup was shown.
            await Assert.ThrowsAsync<RetryingCanceledException>(() => facade.CallAndRepeatWhileFails(Failing(fail), _view));
            Assert.Equal(new[] { "NoInternetConnectionPopup" }, _popups);

            _calls = 0;
            // With allowCancelRepeating set to false the refusal is ignored: two failures and then
            // a success make three calls.
            Assert.Equal(42, await facade.CallAndRepeatWhileFails(Failing(fail, fail), _view, allowCancelRepeating: false));
            Assert.Equal(3, _calls);

            // A safe call recovers once and then reports the failure instead of retrying.
            _calls = 0;
            _answers["NoInternetConnectionPopup"] = () => true;
            // Even after a positive answer, SafeCall stops after one attempt and returns an
            // unsuccessful result instead of throwing.
            var result = await facade.SafeCall(Failing(fail), _view);
            Assert.False(result.Success);
            Assert.Equal(1, _calls);
        }

        /// <summary>
        /// A PlayingAround session loss shows its popup, reloads the game once and throws
        /// ReconnectInAppException. With reconnectHack, SafeCall shows the session-expired popup
        /// and throws the same exception, and the reload count stays at one.
        /// </summary>
        [Fact]
        public async Task ALostSessionIsShownThenTheGameReloads()
        {
            var facade = Facade();

            await Assert.ThrowsAsync<ReconnectInAppException>(() =>
                facade.CallAndRepeatWhileFails(Failing(new SessionLostException("taken", RequestManager.PlayingAroundCode, true)), _view));
            Assert.Equal(new[] { "PlayingAroundPopup" }, _popups);
            Assert.Equal(1, _reloads);

            // The in-app reconnect ends the call without reloading.
            _calls = 0;
            await Assert.ThrowsAsync<ReconnectInAppException>(() =>
                facade.SafeCall(Failing(new SessionLostException("expired", RequestManager.SessionExpiredCode, false)), _view, reconnectHack: true));
            Assert.Equal("SessionExpiredPopup", _popups.Last());
            Assert.Equal(1, _reloads);
        }
    }
}
