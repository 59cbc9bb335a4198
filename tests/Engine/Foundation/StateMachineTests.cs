/*
 * Tests StateMachine transitions driven by posted events, with the machine's pulse advanced by
 * hand. AddState logs each state's enter and exit. The tests show that ParamEventTransition
 * matches on its parameter value, that EventTypeTransition matches the exact event type, and that
 * an event posted mid-transition waits for the target. They also cover animated transitions and
 * enter actions, which advance only on pulse frames, and Finished events, including a final child
 * finishing its parent.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.States;
using Xunit;

namespace EngineTests.Foundation
{
    /// <summary>
    /// Transitions of a StateMachine on posted events.
    /// </summary>
    public class StateMachineTests
    {
        private readonly ManualFramePulse _pulse = new ManualFramePulse();
        private readonly List<string> _log = new List<string>();
        private readonly StateMachine _machine;
        private uint _frame;

        /// <summary>
        /// Derived subclasses Other to show that a type transition does not match subclasses.
        /// </summary>
        private class Other : Event
        {
        }

        private class Derived : Other
        {
        }

        public StateMachineTests()
        {
            // Animations and enter actions run on this pulse, so they advance only when a test
            // calls Pulsate.
            _machine = new StateMachine(_pulse);
        }

        private State AddState(string id)
        {
            var state = new State { Id = id };
            state.Entered += () => _log.Add("enter " + id);
            state.Exited += () => _log.Add("exit " + id);
            _machine.AddState(state);
            return state;
        }

        /// <summary>
        /// ActiveStates lists the innermost state first, as the last test checks.
        /// </summary>
        private string Active
        {
            get { return _machine.ActiveStates[0].Id.String; }
        }

        [Fact]
        public void ParamEventMovesToTheTargetOfTheMatchingTransition()
        {
            var idle = AddState("idle");
            var spin = AddState("spin");
            var win = AddState("win");
            idle.AddTransition(new ParamEventTransition<FastString>("spin", spin));
            spin.AddTransition(new ParamEventTransition<FastString>("win", win));
            _machine.InitialState = idle;
            _machine.Start();

            _machine.PostEvent(new ParamEvent<FastString>("win"));
            // idle has no transition for "win", so the machine stays in idle.
            Assert.Equal("idle", Active);

            _machine.PostEvent(new ParamEvent<FastString>("spin"));
            _machine.PostEvent(new ParamEvent<FastString>("win"));

            Assert.Equal("win", Active);
            Assert.Equal(new[] { "enter idle", "exit idle", "enter spin", "exit spin", "enter win" }, _log);
        }

        [Fact]
        public void EventTypeTransitionTakesTheExactTypeOnly()
        {
            var a = AddState("a");
            var b = AddState("b");
            a.AddTransition(new EventTypeTransition<Other>(b));
            _machine.InitialState = a;
            _machine.Start();

            // Derived is not Other exactly, so a stays active.
            _machine.PostEvent(new Derived());
            Assert.Equal("a", Active);

            _machine.PostEvent(new Other());
            Assert.Equal("b", Active);
        }

        [Fact]
        public void EventPostedWhileTransitionRunsWaitsUntilTheTargetIsEntered()
        {
            var a = AddState("a");
            var b = AddState("b");
            var c = AddState("c");
            var ab = new EventTypeTransition<Other>(b);
            // This handler posts a second Other while a→b runs. The event is not handled by a; it
            // waits until b is entered and then takes b→c.
            ab.Triggered += e => _machine.PostEvent(new Other());
            a.AddTransition(ab);
            b.AddTransition(new EventTypeTransition<Other>(c));
            _machine.InitialState = a;
            _machine.Start();

            _machine.PostEvent(new Other());

            Assert.Equal("c", Active);
            Assert.Equal(new[] { "enter a", "exit a", "enter b", "exit b", "enter c" }, _log);
        }

        [Fact]
        public void AnimatedTransitionEntersItsTargetWhenTheAnimationIsDone()
        {
            var a = AddState("a");
            var b = AddState("b");
            var c = AddState("c");
            // With an animation of 100, the first Other exits a and leaves no state active until
            // the animation is done. The second Other is held until then.
            var ab = new EventTypeTransition<Other>(b) { Animation = new EmptyAction(100) };
            ab.Finished += () => _log.Add("finished");
            a.AddTransition(ab);
            b.AddTransition(new EventTypeTransition<Other>(c));
            _machine.InitialState = a;
            _machine.Start();

            _machine.PostEvent(new Other());
            _machine.PostEvent(new Other());
            Assert.Empty(_machine.ActiveStates);

            // 60 of 100 has passed, so the transition is still running.
            _pulse.Pulsate(++_frame, 60);
            Assert.Empty(_machine.ActiveStates);
            // 120 passes 100: the transition finishes, b is entered, and the held Other moves the
            // machine on to c.
            _pulse.Pulsate(++_frame, 60);

            Assert.Equal("c", Active);
            Assert.Equal(new[] { "enter a", "exit a", "finished", "enter b", "exit b", "enter c" }, _log);
        }

        [Fact]
        public void StateFinishesWhenItsEnterActionIsDoneOrAtOnceWithoutOne()
        {
            var a = AddState("a");
            var b = AddState("b");
            // a finishes after two 60 frames, when its 100 enter action is done. b has no enter
            // action, so it finishes on entry.
            a.EnterAction = new EmptyAction(100);
            a.Finished += () => _log.Add("a finished");
            b.Finished += () => _log.Add("b finished");
            a.AddTransition(new EventTypeTransition<Other>(b));
            _machine.InitialState = a;
            _machine.Start();

            _pulse.Pulsate(++_frame, 60);
            _pulse.Pulsate(++_frame, 60);
            _machine.PostEvent(new Other());

            Assert.Equal(new[] { "enter a", "a finished", "exit a", "enter b", "b finished" }, _log);
        }

        [Fact]
        public void EnteringAFinalStateFinishesItsParent()
        {
            var parent = AddState("parent");
            // child and end are attached by passing parent to their constructors rather than
            // through AddState. That is why they log no enter or exit, yet FindStateById still
            // finds end.
            var child = new State(parent) { Id = "child" };
            var end = new FinalState(parent) { Id = "end" };
            parent.InitialState = child;
            child.AddTransition(new EventTypeTransition<Other>(end));
            parent.Finished += () => _log.Add("parent finished");
            _machine.InitialState = parent;
            _machine.Start();
            Assert.Equal(new[] { "child", "parent" }, new[] { _machine.ActiveStates[0].Id.String, _machine.ActiveStates[1].Id.String });

            _machine.PostEvent(new Other());

            Assert.Equal("end", Active);
            // Entering the final child finishes parent without exiting it.
            Assert.Equal(new[] { "enter parent", "parent finished" }, _log);
            Assert.Same(end, _machine.FindStateById<FinalState>("end"));
        }
    }
}
