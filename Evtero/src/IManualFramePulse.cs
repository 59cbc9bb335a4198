namespace Evtero
{
    /// <summary>
    /// A frame pulse driven from outside, once per frame (PulserPass).
    /// </summary>
    public interface IManualFramePulse : IFramePulse
    {
        void Pulsate(uint frameUID, float elapsedTime);
    }
}
