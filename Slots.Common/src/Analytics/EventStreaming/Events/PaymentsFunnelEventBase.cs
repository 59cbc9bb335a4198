using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming.Events
{
    /// <summary>
    /// An event of a purchase funnel, tied to the others by the funnel id.
    /// </summary>
    public abstract class PaymentsFunnelEventBase : ESEventBase
    {
        public string tran_funnel_id;

        protected PaymentsFunnelEventBase(string eventType) : base(eventType)
        {
        }
    }
}
