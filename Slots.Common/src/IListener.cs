namespace Slots.Common
{
    /// <summary>
    /// Handles the messages of type T sent through the event aggregator.
    /// </summary>
    public interface IListener<in T>
    {
        void Handle(T message);
    }
}
