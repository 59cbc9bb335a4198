using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common;
using BrivaRix.Common.Stages.Plugin;
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;
using Plugin.Common.Slot;
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.Factory.Components;
using Plugin.Common.Slot.Slot;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngineTests;
using Slots.Common;
using Slots.Common.Plugin;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// Machines 4 (5 reels x 3 rows) and 38 (5 x 4) spun through their slot games against the game
    /// server stand-in, each on its reel config as the app ships it and on a reels rig's engine of
    /// that config's shape in place of its scene.
    /// </summary>
    [Collection("Spin conversions")]
    public class ReelsMachineSpinTests : IDisposable
    {
        private readonly PluginRig _rig = new PluginRig();

        public void Dispose()
        {
            _rig.Dispose();
        }

        [Fact]
        public async Task ReelsStopOnTheDealtSymbolsAndTheWinIsPaid()
        {
            await _rig.LoginAsync();
            foreach (var (id, rows) in new[] { (4, 3), (38, 4) })
            {
                var shipped = ReelsEngineConfigManager.GetConfig(_rig.Game, id);
                Assert.Equal(rows, shipped.staticConfig.reelsHeight.Max());
                var count = shipped.staticConfig.reelsHeight.Length;
                var reels = new ReelRig(count, rows);
                var slot = new Machine(_rig, id, new GameConfig(shipped, 640), reels);
                await slot.StartAsync();

                for (int spin = 0; ; spin++)
                {
                    Assert.True(spin < 200, "no win in 200 spins");
                    var coins = _rig.Session.CurrentCoins;
                    var before = slot.ResponseWrapper.SpinResult;
                    var requests = Spins();
                    // As the footer's spin does (SpinGameLogicComponentListener): the bet is taken
                    // from the coins, then the reels spin.
                    var bet = slot.GameFeatureManager.TotalFeatureValue;
                    _rig.Session.AddToCoinsFromSlot(-bet);
                    slot.Reels.DoSpin();
                    Assert.True(reels.RunUntil(() => slot.ResponseWrapper.SpinResult != before
                        && ReelsStates.ActiveStateIs(slot.Reels.GameLogic, ReelsStates.Idle)), "the reels did not come to rest");

                    var dealt = slot.ResponseWrapper.SpinResult;
                    Assert.Equal(rows, dealt.viewReels.Count);
                    for (int reel = 0; reel < count; reel++)
                    {
                        for (int row = 0; row < rows; row++)
                        {
                            Assert.Equal(dealt.viewReels[row][reel], reels.Engine.GetStopedIconIndex(reel, row));
                        }
                    }
                    // A spin that gave respins or free spins goes on with them before the reels rest.
                    if (Spins() == requests + 1)
                    {
                        Assert.Equal(bet, dealt.bet.value * dealt.linesCount);
                        Assert.Equal(coins - bet + dealt.winAmount, _rig.Session.CurrentCoins);
                        if (dealt.winAmount > 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private int Spins()
        {
            return _rig.Sent.Requests.Count(r => r.Item1.EndsWith("game/spin.do"));
        }

        /// <summary>
        /// A machine set up as its LoadScene does, less the scenes: the reels, lines and state
        /// machine are the rig's, the rest the game's own.
        /// </summary>
        private class Machine : GraphicsSlotGame<BaseReelsGame>
        {
            private readonly PluginRig _rig;
            private readonly ReelRig _reels;

            public Machine(PluginRig rig, int id, GameConfig config, ReelRig reels)
                : base(new GameInfo(1, id), rig.Game, new BaseReelsGame(config), rig.GameService, rig.Session,
                    new PluginRequestFacade(new RequestFacade(null, null, rig.Requests, rig.Settings, null, null), null),
                    null, new CommonComponentsBuilder(), new EventAggregator(null))
            {
                _rig = rig;
                _reels = reels;
                SetParametrs(new PluginFeatures(), null, null);
            }

            public BaseReelsGame Reels
            {
                get { return ReelsGame; }
            }

            public async Task StartAsync()
            {
                var start = await DoStartGameRequestAsync(Task.CompletedTask, CancellationToken.None);
                var scene = new SceneObject(Game, _contentManager);
                _loadContext = new LoadContext(scene, _rig.Session, ReelsGame, _graphicsSlotParams, _responseWrapper, Game, _contentManager,
                    _sceneBuilder, scene, Tickable, DoScatterGameRequestAsync, _requestFacade, _gameService, _gameInfo, new PluginFeatures(),
                    scene, new SlotStateProvider(), null, null, CancellationTokenSource, _eventAggregator);
                CreateMachineEnviroment();
                _gameEnviroment.CheatArea = new CheatArea(Game, new Size(100, 300), 5, _eventAggregator);
                var lines = new PolylineSheet(Enumerable.Repeat(new PolylineData(new PolylineDataItem[0]), 20));
                _gameEnviroment.ReelEngine = _reels.Engine;
                _gameEnviroment.IconEnumerator = _reels.Enumerator;
                _gameEnviroment.GameLogic = new BaseGameLogic(_reels.Pulse);
                _gameEnviroment.RegularSpinSoundModel = _gameEnviroment.FreeSpinSoundModel = new NoSounds();
                _gameEnviroment.AbstractActionPlanBuilder = new BaseActionPlanBuilder(_reels.Engine, new DefaultLineModel(lines, lines, lines, 8),
                    new LinesList(), "", null, null, null, new List<IconDescr>(), null);
                _gameEnviroment.BehaviorDescriptionProvider = _graphicsSlotParams.BehaviorDescriptionProvider;
                // As Subscribe does: the reels' win goes out as a Win message, which pays it in.
                _eventAggregator.AddListener(this);
                ReelsGame.OnUpdateBalance += (win, amount) => SendWinMessage(win, amount);
                // The slot stage's listeners, which let each step go on at once.
                ReelsGame.IsGiftFreeSpinsGained += e => { e.Awaiter.AddRef(); e.Awaiter.Release(); };
                ReelsGame.EndSpin += awaiter => { awaiter.AddRef(); awaiter.Release(); };
                ReelsGame.ReSpinStart += e => e.Awaiter.Release();
                ReelsGame.LastReSpin += e => e.Awaiter.Release();
                ReelsGame.StartFreeSpins += e => e.Awaiter.Release();
                ReelsGame.EndFreeSpins += e => e.Awaiter.Release();
                // As the scatter game does when it ends (its pick needs its scene).
                ReelsGame.StartScatter += view => ReelsStates.GoTo(ReelsGame.GameLogic, ReelsStates.NextProcess);
                ReelsGame.StartGame(_gameEnviroment, start);
            }

            /// <summary>
            /// The reply is awaited here, so the game goes on on the frames' thread as on the game's.
            /// </summary>
            protected override Task<SpinResponse> DoSpinRequestAsync()
            {
                return Task.FromResult(base.DoSpinRequestAsync().Result);
            }
        }
    }
}
