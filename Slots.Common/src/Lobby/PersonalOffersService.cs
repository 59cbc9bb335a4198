using System;
using System.Threading.Tasks;
using Slots.Common.Events;
using Slots.Common.Lobby.Model.PersonalOffers;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;

namespace Slots.Common.Lobby
{
    /// <summary>
    /// Holds the player's active personal offer and tells the listeners when it changes.
    /// </summary>
    public class PersonalOffersService
    {
        private readonly GameSession _gameSession;
        private readonly RequestManager _requestManager;

        public PersonalOffersService(GameSession gameSession, RequestManager requestManager)
        {
            _gameSession = gameSession;
            _requestManager = requestManager;
        }

        public event Func<ActiveOfferChangedEvent, Task> ActiveOfferChanged;

        /// <summary>
        /// Null when the player has no offer.
        /// </summary>
        public GameOffer ActiveGameOffer { get; private set; }

        /// <summary>
        /// Forgets the offer without telling anyone (a new login starts without one).
        /// </summary>
        public void Reset()
        {
            ActiveGameOffer = null;
        }

        /// <summary>
        /// Loads the player's offer from the server (one whose end time has passed counts as none),
        /// keeps its end time in the session, and tells the listeners; a failed load keeps the
        /// offer as it was.
        /// </summary>
        public async Task Reload()
        {
            GameOffer offer;
            try
            {
                offer = await _requestManager.MakeRequest<GameOffer>(RpcAddresses.GetPersonalOffer, new ApiRequest.Base());
            }
            catch (Exception)
            {
                return;
            }
            if (offer != null && offer.endTime <= DateTime.Now)
            {
                offer = null;
            }
            if (offer == null && ActiveGameOffer == null)
            {
                return;
            }

            ActiveGameOffer = offer;
            _gameSession.PersonalOfferEndTime = offer != null ? offer.endTime : DateTime.MinValue;
            var handlers = ActiveOfferChanged;
            if (handlers != null)
            {
                foreach (Func<ActiveOfferChangedEvent, Task> handler in handlers.GetInvocationList())
                {
                    await handler(new ActiveOfferChangedEvent(offer, false));
                }
            }
        }
    }
}
