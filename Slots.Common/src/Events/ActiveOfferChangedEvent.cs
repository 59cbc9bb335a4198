using Slots.Common.Lobby.Model.PersonalOffers;

namespace Slots.Common.Events
{
    public class ActiveOfferChangedEvent
    {
        public ActiveOfferChangedEvent(GameOffer gameOffer, bool showPopup)
        {
            GameOffer = gameOffer;
            ShowPopup = showPopup;
        }

        public GameOffer GameOffer { get; private set; }

        /// <summary>
        /// True when the offer is to be shown to the player right away.
        /// </summary>
        public bool ShowPopup { get; private set; }
    }
}
