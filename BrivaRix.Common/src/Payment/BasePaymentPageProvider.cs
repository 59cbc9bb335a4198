/*
 * Builds the payment page providers once and hands one out to callers. The constructor stores the
 * request facade, lobby service and game session. It then builds an OPS provider and an NPS
 * provider that share those three dependencies, and GetPaymentPageService returns the OPS
 * instance.
 */
using BrivaRix.Common.Payment.PaymentPageProvider;
using Slots.Common;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;

namespace BrivaRix.Common.Payment
{
    public class BasePaymentPageProvider
    {
        private RequestFacade _requestFacade;
        private LobbyService _lobbyService;
        private GameSession _gameSession;

        private IPaymentPageProvider _paymentPageProviderOPS;
        private IPaymentPageProvider _paymentPageProviderNPS;

        public BasePaymentPageProvider(
            RequestFacade requestFacade,
            LobbyService lobbyService,
            GameSession gameSession)
        {
            this._requestFacade = requestFacade;
            this._lobbyService = lobbyService;
            this._gameSession = gameSession;

            // Providers are built before the constructor returns, so GetPaymentPageService gives a
            // non-null result right after construction.
            InitPaymentPageProviders();
        }

        private void InitPaymentPageProviders()
        {
            this._paymentPageProviderOPS = new PaymentPageProviderOPS(_requestFacade, _lobbyService, _gameSession);
            this._paymentPageProviderNPS = new PaymentPageProviderNPS(_requestFacade, _lobbyService, _gameSession);
        }

        public IPaymentPageProvider GetPaymentPageService(bool isNPSEnabled = false)
        {
            return _paymentPageProviderOPS;
        }
    }

}
