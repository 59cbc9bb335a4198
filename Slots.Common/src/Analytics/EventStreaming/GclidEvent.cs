/*
 * Stream event "gclid" with a referrer, a product and a deeplink flag, all three set by the
 * constructor.
 */
using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming
{
    public class GclidEvent : ESEventBase
    {
        public string referrer;
        public string product;
        public bool is_deeplink;

        public GclidEvent(string referrer, string product, bool isDeeplink) : base("gclid")
        {
            this.referrer = referrer;
            this.product = product;
            is_deeplink = isDeeplink;
        }
    }
}
