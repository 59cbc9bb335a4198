// Game server stand-in (see Server): the server's double-or-nothing card game on a spin's win.
using System;
using System.Collections.Generic;
using Slots.Common.Plugin.Model;

namespace GameServer
{
    /// <summary>
    /// Double-or-nothing on a spin's win: each card drawn (0..51, suits of 13: clubs, spades,
    /// diamonds, hearts) doubles the stake for a right colour (0 black, 1 red) or quadruples it for
    /// a right suit; a wrong guess loses it.
    /// </summary>
    public class DonGame
    {
        private const int CardsInSuit = 13;
        private const int Cards = 52;

        public int GameSubTypeId;
        public double Balance;
        public readonly List<int> CardsDrawn = new List<int>();

        public void Guess(Random random, int selection, bool colors)
        {
            var card = random.Next(Cards);
            var suit = card / CardsInSuit;
            CardsDrawn.Add(card);
            var right = colors ? suit / 2 == selection : suit == selection;
            Balance = right ? Balance * (colors ? 2 : 4) : 0;
        }

        public UserDonResponse Response()
        {
            return new UserDonResponse { userDONInfo = new UserDonInfo { balance = Balance, cards = new List<int>(CardsDrawn) } };
        }
    }
}
