using System;
using Evtero.Events;
using Evtero.States;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra
{
    /// <summary>
    /// A transition of the game state machine: on a response the condition accepts (given the
    /// response and the one before), or, with no condition, on the event type given.
    /// </summary>
    public class ConditionTransition<TResponse> : ResponseTransition<TResponse>
    {
        private readonly Func<TResponse, TResponse, bool> _condition;
        private readonly Type _eventType;

        public ConditionTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder, Func<TResponse, TResponse, bool> condition)
            : base(targetState, responseHolder)
        {
            _condition = condition;
        }

        public ConditionTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder, Type eventType)
            : base(targetState, responseHolder)
        {
            _eventType = eventType;
        }

        protected override bool EventTest(Event e)
        {
            return _eventType != null ? _eventType.IsInstanceOfType(e) : base.EventTest(e);
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return _condition(re.Response, PreviousResponse);
        }
    }
}
