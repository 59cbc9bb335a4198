namespace Evtero.Actions
{
    /// <summary>
    /// Marks an action whose pace is set from outside, by a handler that tells it when to finish.
    /// </summary>
    public interface ITempoAction
    {
    }
}
