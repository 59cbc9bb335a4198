using Evtero.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Events
{
    /// <summary>
    /// The player asked to stop the reels at once.
    /// </summary>
    public class StopEvent : Event
    {
    }
}
