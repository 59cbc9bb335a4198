namespace ReelsEngine.BaseGame.GameStateMachine.Events
{
    /// <summary>
    /// The latest response of a game state machine and the one before it.
    /// </summary>
    public class ResponseHolder<TResponse>
    {
        public TResponse CurrentResponse { get; private set; }

        public TResponse PreviousResponse { get; private set; }

        public void Set(TResponse response)
        {
            PreviousResponse = CurrentResponse;
            CurrentResponse = response;
        }
    }
}
