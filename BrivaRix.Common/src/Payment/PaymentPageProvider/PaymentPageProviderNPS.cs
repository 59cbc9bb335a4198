/*
 * Holds the request facade, lobby service and game session for the NPS payment page provider,
 * which BasePaymentPageProvider creates next to the OPS provider.
 */
using BrivaRix.Common.Screens;
using Slots.Common;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Payments;

namespace BrivaRix.Common.Payment.PaymentPageProvider
{
    internal partial class PaymentPageProviderNPS : IPaymentPageProvider
    {
        private RequestFacade _requestFacade;
        private LobbyService _lobbyService;
        private GameSession _gameSession;

        public PaymentPageProviderNPS(RequestFacade requestFacade, LobbyService lobbyService, GameSession gameSession)
        {
            this._requestFacade = requestFacade;
            this._lobbyService = lobbyService;
            this._gameSession = gameSession;
        }
    }
}
