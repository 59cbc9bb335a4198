namespace Slots.Common
{
    /// <summary>
    /// Where user status messages are sent: the app's event aggregator, given by the code that
    /// builds it.
    /// </summary>
    public static class UserStausEventModel
    {
        public static IEventAggregator Aggregator { get; set; }
    }
}
