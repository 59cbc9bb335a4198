namespace Slots.Common.Events
{
    /// <summary>
    /// The screen went into or out of full screen.
    /// </summary>
    public class FullScreenSwitchEvent
    {
    }
}
