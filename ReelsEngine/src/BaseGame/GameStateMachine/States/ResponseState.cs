using System;
using Evtero.States;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.States
{
    /// <summary>
    /// A state that tells its listeners the current and previous response as it is entered and
    /// left. A passing state offers the current response to its transitions once its enter action
    /// is done, so the machine goes on by itself.
    /// </summary>
    public class ResponseState<TResponse> : State
    {
        public event Action<TResponse, TResponse> ParamedEntering;
        public event Action<TResponse, TResponse> ParamedEntered;
        public event Action<TResponse, TResponse> ParamedExited;

        protected readonly ResponseHolder<TResponse> responseHolder;

        public ResponseState(ResponseHolder<TResponse> responseHolder, string id, bool passing = false)
        {
            this.responseHolder = responseHolder;
            Id = id;
            Entering += () => Raise(ParamedEntering);
            Entered += () => Raise(ParamedEntered);
            if (passing)
            {
                Finished += () => StateMachine.PostEvent(new ResponseEvent<TResponse>(CurrentResponse));
            }
            Exited += () => Raise(ParamedExited);
        }

        public TResponse CurrentResponse
        {
            get { return responseHolder.CurrentResponse; }
        }

        public TResponse PreviousResponse
        {
            get { return responseHolder.PreviousResponse; }
        }

        private void Raise(Action<TResponse, TResponse> handler)
        {
            if (handler != null)
            {
                handler(CurrentResponse, PreviousResponse);
            }
        }
    }
}
