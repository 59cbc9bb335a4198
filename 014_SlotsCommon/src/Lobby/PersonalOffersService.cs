using System;
using System.Threading.Tasks;
using Slots.Common.Events;
using Slots.Common.Lobby.Model.PersonalOffers;

namespace Slots.Common.Lobby
{
    /// <summary>
    /// Holds the player's active personal offer and tells the listeners when it changes.
    /// </summary>
    public class PersonalOffersService
    {
        private readonly GameSession _gameSession;

        public PersonalOffersService(GameSession gameSession)
        {
            _gameSession = gameSession;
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
        /// Drops the active offer once its end time has passed, and tells the listeners.
        /// </summary>
        public async Task Reload()
        {
            if (ActiveGameOffer == null || _gameSession.PersonalOfferEndTime > DateTime.Now)
            {
                return;
            }

            ActiveGameOffer = null;
            var handlers = ActiveOfferChanged;
            if (handlers != null)
            {
                foreach (Func<ActiveOfferChangedEvent, Task> handler in handlers.GetInvocationList())
                {
                    await handler(new ActiveOfferChangedEvent(null, false));
                }
            }
        }
    }
}
