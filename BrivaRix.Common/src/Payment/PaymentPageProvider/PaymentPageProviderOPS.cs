/*
 * Loads the payment page for a payment type from the lobby service. With no screen, the lobby call
 * runs once. With a screen, it runs through the request facade's repeat-while-fails helper with a
 * loader shown. In both cases the resulting task is awaited under the caller's cancellation token.
 */
using BrivaRix.Common.Screens;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Payments;
using System.Threading;
using System.Threading.Tasks;

namespace BrivaRix.Common.Payment.PaymentPageProvider
{
    internal class PaymentPageProviderOPS : IPaymentPageProvider
    {
        private RequestFacade _requestFacade;
        private LobbyService _lobbyService;

        public PaymentPageProviderOPS(RequestFacade requestFacade, LobbyService lobbyService, GameSession gameSession)
        {
            this._requestFacade = requestFacade;
            this._lobbyService = lobbyService;
        }

        public async Task<PaymentPage> GetPaymentPage(
            PaymentType paymentType,
            IViewContext screen,
            CancellationToken cancellationToken,
            bool useSilentReconnect = true)
        {
            var task = screen == null
                   ? _lobbyService.GetPaymentPageAsync(paymentType)
                   : _requestFacade.CallAndRepeatWhileFails(async () =>
                   {
                       return await _lobbyService.GetPaymentPageAsync(paymentType);
                   }, screen, cancellationToken, useSilentReconnect, isOpenLoader: true);

            // The token reaches the task only through WithCancellation on the screen-less path,
            // since that branch passes it nowhere else.
            return await task.WithCancellation(cancellationToken);
        }
    }
}
