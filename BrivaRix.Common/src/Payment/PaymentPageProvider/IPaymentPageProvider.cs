/*
 * Single contract for fetching a PaymentPage for a payment type on a given screen. The call is
 * cancellable, and silent reconnect is on unless false is passed.
 */
using BrivaRix.Common.Screens;

using Slots.Common.Lobby.Model.Payments;

using System.Threading;
using System.Threading.Tasks;

namespace BrivaRix.Common.Payment.PaymentPageProvider
{
    public interface IPaymentPageProvider
    {
        Task<PaymentPage> GetPaymentPage(PaymentType paymentType, IViewContext screen, CancellationToken cancellationToken, bool useSilentReconnect = true);
    }
}
