/*
 * Declares the payment flow the game uses. It initializes the store and buys a product, either
 * from a prepared PaymentInfo or from its type and cost. It also restores the purchases kept for a
 * user. Purchased lets listeners react once a purchase goes through.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.Payments;

namespace Slots.Common.Payments
{
    /// <summary>
    /// Buys the store's products and restores purchases not yet credited.
    /// </summary>
    public interface IPaymentService
    {
        event Action Purchased;

        void Initialize();

        bool IsInitialized();

        bool IsNeedRestore(long userDbId);

        Task<IEnumerable<PaymentInfo>> Restore(long userDbId);

        Task<PaymentInfo> Buy(PaymentInfo paymentInfo, ulong? tranFunnelId);

        Task<PaymentInfo> Buy(ProductType productType, CurrencyInfoBase cost, TransactionSource transactionSource, PaymentType paymentType,
            ClientType clientType, long userDbId, ulong? tranFunnelId);
    }
}
