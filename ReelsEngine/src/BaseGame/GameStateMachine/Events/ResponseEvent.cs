using Evtero.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Events
{
    /// <summary>
    /// Offers a response to the active state's transitions.
    /// </summary>
    public class ResponseEvent<TResponse> : Event
    {
        public ResponseEvent(TResponse response)
        {
            Response = response;
        }

        public TResponse Response { get; private set; }
    }
}
