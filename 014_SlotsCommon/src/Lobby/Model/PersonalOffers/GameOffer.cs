namespace Slots.Common.Lobby.Model.PersonalOffers
{
    public class GameOffer
    {
    }
}
