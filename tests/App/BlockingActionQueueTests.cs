/*
 * Drives the app's singleton BlockingActionQueue with commands that record their name when run and
 * their completion status when finished. An action whose body awaits a task stays running until
 * that task ends, which lets a test hold the queue and add more actions behind it. The tests check
 * priority order, forced clearing and the status given to a failing action.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Stages.Lobby;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// The queue of blocking actions in the started app (it runs them on the game thread).
    /// </summary>
    [Collection("App")]
    public class BlockingActionQueueTests
    {
        private readonly ConcurrentQueue<string> _ran = new ConcurrentQueue<string>();
        private readonly ConcurrentDictionary<string, CompletedStatus> _results = new ConcurrentDictionary<string, CompletedStatus>();

        /// <summary>
        /// When until is null the action finishes at once. Result keeps the last status reported
        /// for each name.
        /// </summary>
        private BlockingActionCommand Command(string name, BlockingActionCommandType type, BlockingActionPriorityType priority, Task until = null)
        {
            return new BlockingActionCommand(async () =>
            {
                _ran.Enqueue(name);
                await (until ?? Task.CompletedTask);
            }, type, null, priority)
            {
                Result = status => _results[name] = status
            };
        }

        /// <summary>
        /// Polls up to 1000 times at 10 ms, about 10 s, then asserts, so a timeout fails with the
        /// condition still false.
        /// </summary>
        private async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 1000 && !condition(); i++)
            {
                await Task.Delay(10);
            }
            Assert.True(condition());
        }

        [Fact]
        public async Task WaitingActionsRunOneAtATimeHighestPriorityFirst()
        {
            var queue = BlockingActionQueue.Instance;
            var gate = new TaskCompletionSource<bool>();
            queue.AddAction(Command("first", BlockingActionCommandType.DepositBox_OpenScreen, BlockingActionPriorityType.Highest, gate.Task));
            await WaitFor(() => _ran.Contains("first"));

            queue.AddAction(Command("low", BlockingActionCommandType.DepositBox_Widget, BlockingActionPriorityType.Low));
            queue.AddAction(Command("normal", BlockingActionCommandType.DepositBox_OpenVideo, BlockingActionPriorityType.Normal));
            queue.AddAction(Command("high", BlockingActionCommandType.DepositBox_OnTheWay, BlockingActionPriorityType.High));
            // A unique action of a type already queued is dropped.
            queue.AddAction(Command("again", BlockingActionCommandType.DepositBox_Widget, BlockingActionPriorityType.Highest));
            // Gives the queue 100 ms to start anything else. While the gate is closed only "first"
            // may have run.
            await Task.Delay(100);
            Assert.Equal(new[] { "first" }, _ran);

            gate.SetResult(true);
            await WaitFor(() => _results.ContainsKey("low"));
            // Once the gate opens, the waiting actions run high, normal, low, and "again" never
            // runs.
            Assert.Equal(new[] { "first", "high", "normal", "low" }, _ran);
            Assert.All(_results.Values, status => Assert.Equal(CompletedStatus.Success, status));
        }

        [Fact]
        public async Task AForcedClearStopsWaitingOnTheRunningActionAndCancelsTheWaitingOnes()
        {
            var queue = BlockingActionQueue.Instance;
            // A task that is never completed keeps "stuck" running indefinitely.
            queue.AddAction(Command("stuck", BlockingActionCommandType.Jackpot_RunMinigame, BlockingActionPriorityType.Highest, new TaskCompletionSource<bool>().Task));
            await WaitFor(() => _ran.Contains("stuck"));
            queue.AddAction(Command("waiting", BlockingActionCommandType.DepositBox_Widget, BlockingActionPriorityType.Low));

            var clear = Command("clear", BlockingActionCommandType.Force_ClearActions, BlockingActionPriorityType.Highest);
            // The clear command's handler returns true.
            clear.NeedToClearActionsEvent += () => true;
            queue.AddAction(clear);

            await WaitFor(() => _results.ContainsKey("waiting"));
            // "waiting" never ran and got Cancel. "stuck" got some status, which shows the queue
            // stopped waiting on it.
            Assert.Equal(new[] { "stuck", "clear" }, _ran);
            Assert.Equal(CompletedStatus.Cancel, _results["waiting"]);
            Assert.True(_results.ContainsKey("stuck"));
        }

        [Fact]
        public async Task AnActionThatFailsIsReportedAsAnException()
        {
            // LobbyStage.PlaySuperBonusClick reads only Success as a finished action.
            BlockingActionQueue.Instance.AddAction(Command("failing", BlockingActionCommandType.LobbyStage_PlaySuperBonus, BlockingActionPriorityType.Normal,
                Task.FromException(new InvalidOperationException())));

            // Task.FromException makes the body throw on await, and the queue reports Exception
            // rather than Success.
            await WaitFor(() => _results.ContainsKey("failing"));
            Assert.Equal(CompletedStatus.Exception, _results["failing"]);
        }
    }
}
