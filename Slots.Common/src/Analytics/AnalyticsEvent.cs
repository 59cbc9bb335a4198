namespace Slots.Common.Analytics
{
    /// <summary>
    /// An analytics event: its category and its name (the action).
    /// </summary>
    public class AnalyticsEvent
    {
        public AnalyticsEvent(string category, string name)
        {
            Category = category;
            Name = name;
        }

        public string Category { get; private set; }

        public string Name { get; private set; }
    }
}
