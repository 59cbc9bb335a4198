/*
 * Tests the engine's action types by driving an ActionActivator through a ManualFramePulse one
 * frame at a time. Each test builds a tree of actions and wraps the ones it watches with Logged,
 * so their Beginning and Done events append "name begins/done time" to _log. It then starts an
 * activator, pulses frames with RunUntil, and compares the log with the expected order and times.
 * _time and _frame are shared by RunUntil and the log handlers, so each logged time is the test
 * clock at the end of the frame that raised the event.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Xunit;

namespace EngineTests.Actions
{
    public class ActionsTests
    {
        private readonly ManualFramePulse _pulse = new ManualFramePulse();
        private readonly List<string> _log = new List<string>();
        private uint _frame;
        private float _time;

        /// <summary>
        /// Pulses frames of the given length until the given time.
        /// </summary>
        private void RunUntil(float time, float frame)
        {
            // The loop runs until the clock reaches the target. With frames of 50 and a target of
            // 300 it pulses six times and ends with _time at exactly 300; a target that is not a
            // multiple of the frame is overshot.
            while (_time < time)
            {
                // The clock is advanced before the pulse, so handlers raised inside the first
                // frame log 50, not 0.
                _time += frame;
                // Each call uses a fresh frame number, because the activator steps at most once
                // per frame number, as ActivatorStepsOncePerFrameOfTheManualPulse checks.
                _pulse.Pulsate(++_frame, frame);
            }
        }

        /// <summary>
        /// Returns the action it was given, so actions can be wrapped inline while a tree is built.
        /// </summary>
        private T Logged<T>(string name, T action) where T : AbstractAction
        {
            // _time is read when the event fires, not when the handler is hooked.
            action.Beginning += () => _log.Add(name + " begins " + _time);
            action.Done += () => _log.Add(name + " done " + _time);
            return action;
        }

        [Fact]
        public void SequenceRunsItsActionsOneAfterAnother()
        {
            // The first action waits on a condition (the engine's own ConditionalFuncAction).
            var wait = Logged("wait", new ConditionalFuncAction((elapsed, last) => elapsed >= 100));
            // The wait's elapsed time reaches 100 on the second 50 frame, so the empty action
            // begins in that same frame and runs from 100 to 200.
            var empty = Logged("empty", new EmptyAction(100));
            var sequence = Logged("sequence", new SequenceAction(wait, empty));

            new ActionActivator(_pulse, sequence).Start();
            // Running past 200 shows that nothing more is logged once the sequence is done.
            RunUntil(300, 50);

            Assert.Equal(new[]
            {
                "sequence begins 0", "wait begins 0",
                "wait done 100", "empty begins 100",
                "empty done 200", "sequence done 200",
            }, _log);
        }

        [Fact]
        public void SeriesHandsTheRestOfAStepToTheNextAction()
        {
            // In the frame ending at 50, the first FuncAction takes none of the step, so the empty
            // action gets all 50. It reaches 100 in the next frame, and the last FuncAction runs
            // in that same step. The series is therefore done at 100, not 150.
            var series = Logged("series", new SeriesAction(
                new FuncAction(() => _log.Add("first " + _time)),
                new EmptyAction(100),
                new FuncAction(() => _log.Add("last " + _time))));

            new ActionActivator(_pulse, series).Start();
            RunUntil(300, 50);

            Assert.Equal(new[] { "series begins 0", "first 50", "last 100", "series done 100" }, _log);
        }

        [Fact]
        public void ParallelIsDoneWhenItsLongestActionIs()
        {
            var shortOne = Logged("short", new EmptyAction(100));
            var longOne = Logged("long", new EmptyAction(250));
            var parallel = Logged("parallel", new ParallelAction(shortOne, longOne));

            // Duration is the longest child's, 250, not the sum of 350.
            Assert.Equal(250, parallel.Duration);
            new ActionActivator(_pulse, parallel).Start();
            RunUntil(400, 50);

            Assert.Equal(new[]
            {
                "parallel begins 0", "short begins 0", "long begins 0",
                "short done 100", "long done 250", "parallel done 250",
            }, _log);
        }

        [Fact]
        public void RepeatRunsTheActionTheGivenNumberOfTimes()
        {
            var runs = 0;
            var ends = 0;
            // The inner action is not logged by name. Its own counters show that Beginning and
            // Done fire once per repetition.
            var inner = new EmptyAction(100);
            inner.Beginning += () => runs++;
            inner.Done += () => ends++;
            var repeat = Logged("repeat", new RepeatAction(inner, 3));

            var activator = new ActionActivator(_pulse, repeat);
            activator.Start();
            RunUntil(600, 50);

            Assert.Equal(3, runs);
            Assert.Equal(3, ends);
            // The repeat itself begins once and ends once, after 3 × 100.
            Assert.Equal(new[] { "repeat begins 0", "repeat done 300" }, _log);
            // The activator drops back to not started by itself once its action is done.
            Assert.False(activator.Started);
        }

        [Fact]
        public void StoppedActionHoldsAndEndedActionJumpsToItsEnd()
        {
            var value = 0f;
            // Interpolates from 0 to 100 over 400, so after 100 of elapsed time the value is 25.
            var move = new InterpolateAction<float>().WithParameters(400, 0, 100, MathHelper.LinearInterpolation);
            move.ValueChange += v => value = v;
            var skipped = 0;
            var cleaned = 0;
            var sequence = Logged("sequence", new SequenceAction(move,
                new FuncAction(() => skipped++),
                new FuncAction(() => cleaned++, true)));
            var activator = new ActionActivator(_pulse, sequence);

            activator.Start();
            RunUntil(100, 50);
            // After Stop, the frames up to 300 change nothing: the value holds at 25 and the
            // sequence is not done.
            activator.Stop();
            RunUntil(300, 50);

            Assert.Equal(25, value);
            Assert.False(activator.Started);
            Assert.False(sequence.IsDone);

            // End jumps the interpolation to 100. The FuncAction built with true runs, and the
            // other one is skipped. The sequence reports done with the clock at 300, the time End
            // was called.
            activator.End();

            Assert.Equal(100, value);
            Assert.Equal(0, skipped);
            Assert.Equal(1, cleaned);
            Assert.Equal(new[] { "sequence begins 0", "sequence done 300" }, _log);
        }

        [Fact]
        public void ActivatorStepsOncePerFrameOfTheManualPulse()
        {
            var values = new List<float>();
            // Runs over 80 from 0 to 100, so each 20 of elapsed time adds 25.
            var move = new InterpolateAction<float>().WithParameters(80, 0, 100, MathHelper.LinearInterpolation);
            move.ValueChange += values.Add;
            var activator = new ActionActivator(_pulse, move);
            activator.Start();

            _pulse.Pulsate(1, 20);
            // The repeated frame number 1 is ignored, so only one value of 25 has been produced so
            // far.
            _pulse.Pulsate(1, 20);
            activator.Pause = true;
            // While paused, frame 2 adds nothing.
            _pulse.Pulsate(2, 20);
            activator.Pause = false;
            _pulse.TimeScale = 0.5f;
            // A scale of 0.5 turns 40 into 20, giving 50.
            _pulse.Pulsate(3, 40);
            _pulse.TimeScale = 1;
            // 80 more overshoots the end, so the value is clamped to 100 and the action is done.
            // Frame 5 then adds no value.
            _pulse.Pulsate(4, 80);
            _pulse.Pulsate(5, 80);

            Assert.Equal(new[] { 25f, 50f, 100f }, values);
            Assert.True(move.IsDone);
            Assert.False(activator.Started);
        }

        [Fact]
        public void DoneHandlerCanHandTheActivatorItsNextAction()
        {
            var first = Logged("first", new EmptyAction(100));
            var second = Logged("second", new EmptyAction(100));
            var activator = new ActionActivator(_pulse, first);
            // From inside first's Done, the handler swaps in the next action and restarts the same
            // activator. Second begins in that frame at 100 and ends at 200.
            first.Done += () =>
            {
                activator.Action = second;
                activator.Start();
            };

            activator.Start();
            RunUntil(300, 50);

            Assert.Equal(new[] { "first begins 0", "first done 100", "second begins 100", "second done 200" }, _log);
            Assert.False(activator.Started);
        }
    }
}
