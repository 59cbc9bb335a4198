namespace Slots.Common.Analytics.EventStreaming.Payments
{
    /// <summary>
    /// A restored purchase of a super bonus respin, to be collected.
    /// </summary>
    public class CollectSBRRespinEvent
    {
    }
}
