using Evtero.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Events
{
    /// <summary>
    /// The player asked for a spin.
    /// </summary>
    public class SpinEvent : Event
    {
    }
}
