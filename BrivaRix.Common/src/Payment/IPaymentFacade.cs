/*
 * Declares the purchase entry point. Two Buy overloads return PaymentInfo: one builds the purchase
 * from a product type, cost, source and payment type, the other from a transaction id and product
 * name. Both take a nullable funnel id. The facade also fetches payment pages, checks and runs
 * restores per user database id, and raises Purchased.
 */
using BrivaRix.Common.Screens;

using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BrivaRix.Common.Payment
{
    public interface IPaymentFacade
    {
        Task<PaymentInfo> Buy(ProductType productType, CurrencyInfoBase cost, TransactionSource transactionSource, PaymentType paymentType, ulong? tranFunnellId);

        Task<PaymentInfo> Buy(ProductType productType, long transactionId, string productName, ulong? tranFunnellId);

        Task<PaymentPage> GetPaymentPage(PaymentType paymentType, IViewContext screen, CancellationToken cancellationToken, bool useSilentReconnect = true);

        bool IsNeedRestore(long userDbId);

        Task<IEnumerable<PaymentInfo>> Restore(long userDbId);

        event Action Purchased;
    }
}
