using System.Collections.Generic;

namespace Slots.Common.Payments
{
    /// <summary>
    /// Keeps the purchases paid in the store and not yet credited, so they can be restored.
    /// </summary>
    public interface IPaymentStorage
    {
        void Save(PaymentInfo paymentInfo);

        void Remove(PaymentInfo paymentInfo);

        List<PaymentInfo> GetPayments(long userDbId);
    }
}
