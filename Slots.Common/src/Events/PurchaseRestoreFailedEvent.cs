/*
 * Message holding the PaymentInfo of the purchase whose restore failed, set at construction.
 */
using Slots.Common.Payments;

namespace Slots.Common.Events
{
    public class PurchaseRestoreFailedEvent
    {
        public PurchaseRestoreFailedEvent(PaymentInfo paymentInfo)
        {
            PaymentInfo = paymentInfo;
        }

        public PaymentInfo PaymentInfo { get; private set; }
    }
}
