/*
 * Message pairing a restored purchase's PaymentInfo with its cost; both are set only by the
 * constructor, unchecked, so either may be null.
 */
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;

namespace Slots.Common.Events
{
    public class PurchaseRestoredEvent
    {
        public PurchaseRestoredEvent(PaymentInfo paymentInfo, CurrencyInfoBase cost)
        {
            PaymentInfo = paymentInfo;
            Cost = cost;
        }

        public PaymentInfo PaymentInfo { get; private set; }

        public CurrencyInfoBase Cost { get; private set; }
    }
}
