/*
 * Runs GameStateMachine synchronously, with the test class as its ISpinRequestor. DoRequest
 * dequeues a prepared response, so each spin must enqueue one response per request the machine
 * makes, or Dequeue throws. Every state appends its name to _entered when entered. Stop and
 * BeginFreeSpins call Resume at once, so DoSpin runs through to Idle or Bonus before it returns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Xunit;

namespace ReelsEngineTests
{
    /// <summary>
    /// The response-driven machine, with a game that resumes it as soon as the reels stop or a
    /// feature begins.
    /// </summary>
    public class GameStateMachineTests : ISpinRequestor<SpinResponse>
    {
        /// <summary>
        /// Responses are handed to the machine in the order Spin enqueued them.
        /// </summary>
        private readonly Queue<SpinResponse> _responses = new Queue<SpinResponse>();
        private readonly List<string> _entered = new List<string>();
        private readonly GameStateMachine<SpinResponse> _machine;

        public GameStateMachineTests()
        {
            // ManualFramePulse is never advanced here; every step runs off the Entered handlers.
            _machine = new GameStateMachine<SpinResponse>(null, new ManualFramePulse(), this);
            foreach (var state in new[] { _machine.Idle, _machine.MakeRequest, _machine.Stop, _machine.RegularSpin, _machine.BeginFreeSpins,
                _machine.FreeSpin, _machine.EndOfFreeSpins, _machine.Bonus })
            {
                var name = state.Id.ToString();
                state.Entered += () => _entered.Add(name);
            }
            // Without these Resume calls, the machine would stay in Stop or BeginFreeSpins waiting
            // for the game.
            _machine.Stop.Entered += _machine.Resume;
            _machine.BeginFreeSpins.Entered += _machine.Resume;
            // The start response has no free spins, so the first spin begins from the regular
            // path.
            _machine.DoStart(Response(0));
        }

        public Task<SpinResponse> DoRequest()
        {
            return Task.FromResult(_responses.Dequeue());
        }

        private static SpinResponse Response(int freeSpins, bool begin = false)
        {
            return new SpinResponse { FreeSpins = new FreeSpin { Count = freeSpins, IsBegin = begin }, WinLines = new List<Line>() };
        }

        private List<string> Spin(params SpinResponse[] responses)
        {
            foreach (var response in responses)
            {
                _responses.Enqueue(response);
            }
            // Clearing first keeps only the states this spin entered.
            _entered.Clear();
            _machine.DoSpin();
            return _entered;
        }

        [Fact]
        public void RoutesFollowTheResponses()
        {
            Assert.Equal(new[] { "MakeRequest", "Stop", "RegularSpin", "Idle" }, Spin(Response(0)));

            // Count 2 with IsBegin passes through BeginFreeSpins into FreeSpin. Count 1 stays in
            // FreeSpin. Count 0 leaves through EndOfFreeSpins to Idle, with one request per
            // response.
            Assert.Equal(new[]
            {
                "MakeRequest", "Stop", "BeginFreeSpins", "FreeSpin",
                "MakeRequest", "Stop", "FreeSpin",
                "MakeRequest", "Stop", "EndOfFreeSpins", "Idle"
            }, Spin(Response(2, begin: true), Response(1), Response(0)));

            var bonus = Response(0);
            bonus.IsBonus = true;
            // Nothing resumes Bonus, so the machine remains there, as the next assertion checks.
            Assert.Equal(new[] { "MakeRequest", "Stop", "Bonus" }, Spin(bonus));
            Assert.True(_machine.ActiveStateIs("Bonus"));
        }
    }
}
