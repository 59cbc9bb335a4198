/*
 * Base for transitions that fire on ResponseEvent<TResponse>: EventTest hands only events of that
 * type to the subclass's ResponseEventTest. The current and previous responses are read from the
 * shared ResponseHolder rather than kept here. SetLazyAnimation puts off building the animation
 * until it runs.
 */
using System;
using Evtero.Actions;
using Evtero.Events;
using Evtero.States;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra
{
    /// <summary>
    /// Fires on a response its test accepts.
    /// </summary>
    public abstract class ResponseTransition<TResponse> : AbstractTransition, IResponseTransition<TResponse>
    {
        protected readonly ResponseHolder<TResponse> responseHolder;

        protected ResponseTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
        {
            TargetState = targetState;
            this.responseHolder = responseHolder;
        }

        /// <summary>
        /// Read through the holder at each call, so it follows every later Set on that holder.
        /// </summary>
        public TResponse CurrentResponse
        {
            get { return responseHolder.CurrentResponse; }
        }

        public TResponse PreviousResponse
        {
            get { return responseHolder.PreviousResponse; }
        }

        protected override bool EventTest(Event e)
        {
            // Any other event, or a response event of another TResponse, fails the test without
            // calling ResponseEventTest.
            var re = e as ResponseEvent<TResponse>;
            return re != null && ResponseEventTest(re);
        }

        protected abstract bool ResponseEventTest(ResponseEvent<TResponse> re);

        /// <summary>
        /// The animation is built from the current response each time the transition fires.
        /// </summary>
        public void SetLazyAnimation(Func<TResponse, AbstractIntervalAction> animation)
        {
            Animation = new LazyAction(() => animation(CurrentResponse));
        }

        public void SetLazyAnimation(Func<AbstractIntervalAction> animation)
        {
            Animation = new LazyAction(animation);
        }
    }
}
