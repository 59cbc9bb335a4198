using Evtero.States;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra
{
    /// <summary>
    /// Posts an event again once it has led to its target, so the target state goes on at once.
    /// </summary>
    public abstract class RepostResponseTransition<TResponse> : ResponseTransition<TResponse>
    {
        protected RepostResponseTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
            Finished += RepostEvent;
        }

        protected abstract void RepostEvent();
    }
}
