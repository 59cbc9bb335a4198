using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.Payments;

namespace BrivaRix.Common.Payment.PaymentPageProvider
{
    internal partial class PaymentPageProviderNPS
    {
        /// <summary>
        /// The page comes from the same lobby request as the OPS page; with a screen, failures are
        /// retried through the request facade.
        /// </summary>
        public async Task<PaymentPage> GetPaymentPage(PaymentType paymentType, IViewContext screen, CancellationToken cancellationToken, bool useSilentReconnect = true)
        {
            var task = screen == null
                ? _lobbyService.GetPaymentPageAsync(paymentType)
                : _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.GetPaymentPageAsync(paymentType), screen, cancellationToken, useSilentReconnect, isOpenLoader: true);

            return await task.WithCancellation(cancellationToken);
        }
    }
}
