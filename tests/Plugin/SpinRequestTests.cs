/*
 * Checks what a slot puts into its spin.do requests, and how a failed spin reaches the stage. The
 * rig's Recorder keeps each request body, and LastSpin parses the newest spin.do body as JSON for
 * the assertions. Machine is a GraphicsSlotGame for game 4 with no scenes: StartAsync runs the
 * start request and builds the machine environment, and SpinAsync exposes the protected spin
 * request. The error test works against its own ErrorCodeServer and ServiceRig and never uses the
 * rig's server. The "Spin conversions" collection keeps xUnit from running these tests in parallel
 * with the other tests in that collection.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common;
using BrivaRix.Common.Stages.Plugin;
using Evtero;
using Evtero.Scene;
using Newtonsoft.Json.Linq;
using Plugin.Common;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.Factory.Components;
using Plugin.Common.Slot.Slot;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngineTests;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using SlotsCommonTests.Services;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// A slot's spins through the stage's request facade and the game service to the game server
    /// stand-in.
    /// </summary>
    [Collection("Spin conversions")]
    public class SpinRequestTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// server and request pipeline, and Dispose tears them down.
        /// </summary>
        private readonly PluginRig _rig = new PluginRig();

        public void Dispose()
        {
            _rig.Dispose();
        }

        /// <summary>
        /// Last throws if no spin.do request has been sent yet, so this may only be called after a
        /// spin.
        /// </summary>
        private JObject LastSpin()
        {
            return JObject.Parse(_rig.Sent.Requests.Last(r => r.Item1.EndsWith("game/spin.do")).Item2);
        }

        [Fact]
        public async Task SpinCarriesTheBetLinesAndCheatTheGameSet()
        {
            // The player has to be logged in before the machine's start request can go out.
            await _rig.LoginAsync();
            var slot = new Machine(_rig);
            await slot.StartAsync();
            var bets = slot.GameFeatureManager;
            // The lines and the cheat are set after StartAsync, so the spin sends these values and
            // the assertions compare against the same feature manager.
            bets.SetLinesCount(5);
            slot.Cheats.LastCheat = ApiRequest.Cheat.FreeSpins;

            var response = await slot.SpinAsync();

            var sent = LastSpin();
            Assert.Equal(5, (int)sent["lines"]);
            Assert.Equal(bets.BetId, (int)sent["bet_id"]);
            Assert.Equal(bets.FeatureValue, (int)sent["feature_value"]);
            // 4 is the game sub type id the Machine passes in its GameInfo.
            Assert.Equal(4, (int)sent["game_sub_type_id"]);
            Assert.Equal("FreeSpins", (string)sent["cheat"]);
            Assert.Equal(5, response.LinesCount);
            Assert.Equal(bets.BetId, response.Bet.Id);

            // A cheat goes with one spin only.
            await slot.SpinAsync();
            // A key missing from the JSON gives a null token, which casts to a null string. That
            // shows the cheat was cleared after the first spin.
            Assert.Null((string)LastSpin()["cheat"]);
        }

        [Fact]
        public async Task AnErrorReplyCancelsTheSpinAndTellsTheStage()
        {
            using (var errors = new ErrorCodeServer())
            using (var rig = new ServiceRig(errors.BaseUrl))
            {
                var facade = new PluginRequestFacade(new RequestFacade(null, null, rig.Requests, rig.Settings, null, null), null);
                var told = 0;
                // The counter records how many times the facade raised ApiException while handling
                // the failing call.
                facade.ApiException += () => told++;
                // The error server answers with this code, so the spin request fails.
                errors.Code = -57;

                await Assert.ThrowsAsync<OperationCanceledException>(() => facade.CallAndRepeatWhileFails(
                    () => new GameService(rig.Requests, new RecordingAggregator()).SpinAsync<SpinGameResponse>(5, 1, 10, 1, 4, null)));
                // The stage was told exactly once before the call ended in cancellation.
                Assert.Equal(1, told);
            }
        }

        /// <summary>
        /// Machine 4 of the plain builder, set up as its LoadScene does up to the first spin, less
        /// the scenes (the tree has no scene files).
        /// </summary>
        private class Machine : GraphicsSlotGame<BaseReelsGame>
        {
            private readonly PluginRig _rig;

            public Machine(PluginRig rig)
                : base(new GameInfo(1, 4), rig.Game, new BaseReelsGame(new TestGameConfig()), rig.GameService, rig.Session,
                    new PluginRequestFacade(new RequestFacade(null, null, rig.Requests, rig.Settings, null, null), null),
                    null, new CommonComponentsBuilder(), new RecordingAggregator())
            {
                _rig = rig;
                // SetParametrs runs in the constructor, so its features are in place before
                // StartAsync builds the environment.
                SetParametrs(new PluginFeatures(), null, null);
            }

            /// <summary>
            /// This stays null until StartAsync assigns the CheatArea.
            /// </summary>
            public AbstractCheatArea Cheats
            {
                get { return _gameEnviroment.CheatArea; }
            }

            public async Task StartAsync()
            {
                // Unlike a full load, the start response is not kept, because this machine never
                // starts the reels game.
                await DoStartGameRequestAsync(Task.CompletedTask, CancellationToken.None);
                var scene = new SceneObject(Game, _contentManager);
                // The load context is assigned before CreateMachineEnviroment, following the order
                // the machine's scene loading uses.
                _loadContext = new LoadContext(scene, _rig.Session, ReelsGame, _graphicsSlotParams, _responseWrapper, Game, _contentManager,
                    _sceneBuilder, scene, Tickable, DoScatterGameRequestAsync, _requestFacade, _gameService, _gameInfo, new PluginFeatures(),
                    scene, new SlotStateProvider(), null, null, CancellationTokenSource, _eventAggregator);
                CreateMachineEnviroment();
                // This replaces whatever cheat area the environment built, so the test can set
                // LastCheat on it directly.
                _gameEnviroment.CheatArea = new CheatArea(Game, new Size(100, 300), 5, _eventAggregator);
            }

            public Task<SpinResponse> SpinAsync()
            {
                return DoSpinRequestAsync();
            }
        }
    }
}
