/*
 * Runs a BaseReelsGame end to end on a ReelRig and records the route it takes through its game
 * logic states. The constructor subscribes to the Entered event of every child state and wires the
 * rig's engine and enumerator into a GameEnvironment. It also answers each of the game's events at
 * once, serving spin requests from a queue of prepared responses. Spin queues the responses,
 * presses DoSpin and runs frames until the queue is empty and the logic rests in Idle or Bonus,
 * then returns the state names entered. Each test checks that route together with the event log
 * for regular, free, re and bonus spins.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior;
using Slots.Common.Lobby.Model.Games;
using SpinResult = Slots.Common.Plugin.Model.SpinResult;
using Xunit;

namespace ReelsEngineTests
{
    /// <summary>
    /// A spin pressed on a BaseReelsGame runs the reels and then follows its server responses.
    /// </summary>
    [Collection("Spin conversions")]
    public class ReelsGameRoutesTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts from a
        /// fresh rig and game.
        /// </summary>
        private readonly ReelRig _rig = new ReelRig();
        private readonly BaseReelsGame _game = new BaseReelsGame(new TestGameConfig(), 3);
        /// <summary>
        /// Each DoSpinRequestAsync call dequeues one response, so a test must queue exactly as many
        /// responses as its route makes requests. With one too few, Dequeue throws on the empty
        /// queue.
        /// </summary>
        private readonly Queue<SpinResponse> _responses = new Queue<SpinResponse>();
        private readonly List<string> _entered = new List<string>();
        /// <summary>
        /// Never cleared, so each test's event assertions cover everything logged since
        /// construction.
        /// </summary>
        private readonly List<string> _events = new List<string>();

        public ReelsGameRoutesTests()
        {
            var logic = new BaseGameLogic(_rig.Pulse);
            // Only the state machine's direct children are watched, and each is recorded by its Id
            // as a string, which is what the route assertions compare against.
            foreach (var state in logic.StateMachine.Children)
            {
                var name = state.Id.ToString();
                state.Entered += () => _entered.Add(name);
            }
            var environment = new GameEnvironment(null, null)
            {
                ReelEngine = _rig.Engine,
                IconEnumerator = _rig.Enumerator,
                GameLogic = logic,
                RegularSpinSoundModel = new NoSounds(),
                FreeSpinSoundModel = new NoSounds(),
                AbstractActionPlanBuilder = new BaseActionPlanBuilder(_rig.Engine, null, new LinesList(), "", null, null, null, new List<IconDescr>(), null),
                BehaviorDescriptionProvider = new SlotBehaviorDescriptionProvider
                {
                    RegularSpinBehaviorDescription = SlotBehaviorDescription.RegularSpinExpandingWild,
                    FreeSpinBehaviorDescription = SlotBehaviorDescription.FreeSpinExpandingWild,
                    ReSpinBehaviorDescription = SlotBehaviorDescription.ReSpinNormalWild,
                    AutoSpinBehaviorDescription = SlotBehaviorDescription.AutoSpinExpandingWild,
                    ScatterBehaviorDescription = SlotBehaviorDescription.Scatter,
                    BonusBehaviorDescription = SlotBehaviorDescription.Bonus
                }
            };

            // The listeners the app's components would be: each lets the game go on at once.
            _game.DoSpinRequestAsync += () => Task.FromResult(_responses.Dequeue());
            // Pairing AddRef with Release leaves the awaiter's count as it was, so these handlers
            // hold nothing open.
            _game.EndSpin += awaiter => { awaiter.AddRef(); awaiter.Release(); };
            _game.EnterSlot += awaiter => { awaiter.AddRef(); awaiter.Release(); };
            _game.IsGiftFreeSpinsGained += e => { e.Awaiter.AddRef(); e.Awaiter.Release(); };
            // These handlers call Release without an AddRef first, and they log the event name so
            // the order of events can be asserted.
            _game.StartFreeSpins += e => { _events.Add("StartFreeSpins"); e.Awaiter.Release(); };
            _game.EndFreeSpins += e => { _events.Add("EndFreeSpins"); e.Awaiter.Release(); };
            _game.ReSpinStart += e => { _events.Add("ReSpinStart"); e.Awaiter.Release(); };
            // This handler only logs and does not touch the awaiter on e.
            _game.EndReSpin += e => _events.Add("EndReSpin");
            _game.Bonus += () => _events.Add("Bonus");
            // Only the win amount is logged, so a spin with no win shows as "Balance 0".
            _game.OnUpdateBalance += (win, amount) => _events.Add("Balance " + win);

            // The game starts from the same initial and spun grids as the rig's enumerator, plus a
            // no-win response on the initial grid.
            _game.StartGame(environment, new StartGameResponse
            {
                InitialReels = ReelRig.ByRows(1),
                SpinedReels = ReelRig.ByRows(20),
                SpinResponse = Response()
            });
        }

        /// <summary>
        /// The server's spin result with the given rows, converted as the slot games convert it.
        /// </summary>
        private static SpinResponse Response(long win = 0, List<List<int>> rows = null)
        {
            // With no rows given, the view is the initial grid ByRows(1). The bet is an empty Bet,
            // and the server's SpinResult is converted into the game's SpinResponse.
            return SpinResponseProvider.ToInternalSpinRespone(new SpinResult { viewReels = rows ?? ReelRig.ByRows(1), winAmount = win, bet = new Bet() });
        }

        /// <summary>
        /// Spins with the responses and returns the states entered until the game is idle again
        /// (or rests in the bonus).
        /// </summary>
        private List<string> Spin(params SpinResponse[] responses)
        {
            foreach (var response in responses)
            {
                _responses.Enqueue(response);
            }
            _entered.Clear();
            _game.DoSpin();
            // Both parts must hold. The queue empties as soon as the last response is taken, which
            // can be before the states settle. A resting state alone does not show that every
            // queued response was used. Bonus counts as a resting state because a bonus route does
            // not return to Idle.
            Assert.True(_rig.RunUntil(() => _responses.Count == 0
                && (ReelsStates.ActiveStateIs(_game.GameLogic, ReelsStates.Idle) || ReelsStates.ActiveStateIs(_game.GameLogic, ReelsStates.Bonus))));
            return _entered;
        }

        [Fact]
        public void RegularSpinStopsOnTheDealtSymbolsAndGoesBackToIdle()
        {
            // The server deals one list per row, each across the 5 reels.
            var dealt = ReelRig.ByRows(40);
            var route = Spin(Response(40, dealt));

            Assert.Equal(new[] { "MakeRequest", "Stopping", "NextProcess", "RegularSpin", "Idle" }, route);
            // The only event is the balance update carrying this response's win of 40.
            Assert.Equal(new[] { "Balance 40" }, _events);
            for (int reel = 0; reel < ReelRig.Reels; reel++)
            {
                for (int row = 0; row < ReelRig.Rows; row++)
                {
                    // Rows are dealt row-major, so reel k on row r shows dealt[r][k]. For example,
                    // reel 2 on row 1 shows 45 + 2 = 47.
                    Assert.Equal(dealt[row][reel], _rig.Engine.GetStopedIconIndex(reel, row));
                }
            }
        }

        [Fact]
        public void FreeSpinsStartPlayOnTheirOwnAndEnd()
        {
            var award = Response();
            award.IsScatter = true;
            // A FREE_SPINS scatter with one spin awarded starts free spins, and the second queued
            // response plays that single free spin.
            award.ScatterType = "FREE_SPINS";
            award.CurrentFreeSpins = award.TotalFreeSpins = 1;

            var route = Spin(award, Response());

            Assert.Equal(new[]
            {
                "MakeRequest", "Stopping", "NextProcess", "StartFreeSpin", "FreeSpin",
                "MakeRequest", "Stopping", "NextProcess", "RegularSpin", "EndFreeSpin", "Idle"
            }, route);
            // Each spin, including the free one, updates the balance, and the free-spin events
            // wrap the second spin.
            Assert.Equal(new[] { "Balance 0", "StartFreeSpins", "Balance 0", "EndFreeSpins" }, _events);
        }

        [Fact]
        public void ReSpinsRunUntilTheResponseHasNoneLeft()
        {
            var reSpins = Response();
            // A count of 3 starts re spins, and the next response's count of 0 ends them at once.
            // Because the count never reaches 1, no LastReSpin state is entered.
            reSpins.ReSpinCount = 3;

            var route = Spin(reSpins, Response());

            Assert.Equal(new[]
            {
                "MakeRequest", "Stopping", "NextProcess", "StartReSpin", "ReSpin",
                "MakeRequest", "Stopping", "NextProcess", "EndReSpin", "Idle"
            }, route);
            Assert.Equal(new[] { "Balance 0", "ReSpinStart", "Balance 0", "EndReSpin" }, _events);
        }

        [Fact]
        public void OnlyTheReSpinCountedOneIsTheLast()
        {
            // The server counts the re spins down: 3, 2, 1, then none left.
            var counts = new[] { 3, 2, 1, 0 }.Select(count => { var r = Response(); r.ReSpinCount = count; return r; });
            // LastReSpin is subscribed only in this test; its handler logs the amount and releases
            // the awaiter.
            _game.LastReSpin += e => { _events.Add("LastReSpin " + e.ReSpinsAmount); e.Awaiter.Release(); };

            var route = Spin(counts.ToArray());

            // Each count in turn maps to one state: 3 enters StartReSpin, 2 enters ReSpin, 1
            // enters LastReSpin and 0 enters EndReSpin.
            Assert.Equal(new[]
            {
                "MakeRequest", "Stopping", "NextProcess", "StartReSpin", "ReSpin",
                "MakeRequest", "Stopping", "NextProcess", "ReSpin",
                "MakeRequest", "Stopping", "NextProcess", "LastReSpin",
                "MakeRequest", "Stopping", "NextProcess", "EndReSpin", "Idle"
            }, route);
            // Fires once, carrying a ReSpinsAmount of 1.
            Assert.Equal(new[] { "LastReSpin 1" }, _events.Where(e => e.StartsWith("LastReSpin")));
        }

        [Fact]
        public void BonusResponseOpensTheBonus()
        {
            var bonus = Response();
            // IsBonus alone sends the route to the Bonus state, where the wait in Spin stops, so a
            // single response is enough.
            bonus.IsBonus = true;

            var route = Spin(bonus);

            Assert.Equal(new[] { "MakeRequest", "Stopping", "NextProcess", "Bonus" }, route);
            Assert.Equal(new[] { "Balance 0", "Bonus" }, _events);
        }
    }
}
