// Game server stand-in (see Server): the personal offer the server makes a player.
using System;
using Slots.Common.Lobby.Model.PersonalOffers;

namespace GameServer
{
    /// <summary>
    /// The player's personal offer (lobby/get_personal_offer.do): a coin pack at twice the store's
    /// coins for the player's level, on sale until the end of the server's day.
    /// </summary>
    public static class PersonalOffer
    {
        private const double Price = 4.99;
        private const long CoinsPerDollar = 20000;

        public static GameOffer Of(User user)
        {
            return new GameOffer
            {
                coins = (ulong)Math.Round(Price * CoinsPerDollar * (1 + user.Level / 10.0)),
                cost = Price,
                endTime = DateTime.Today.AddDays(1)
            };
        }
    }
}
