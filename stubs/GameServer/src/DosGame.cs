// Game server stand-in (see Server): the server's double-or-nothing (DOS) rounds and the offers after a loss.
using System;
using System.Collections.Generic;
using Slots.Common.Lobby.Model.DOS;

namespace GameServer
{
    /// <summary>
    /// Double-or-nothing (DOS) on a spin's win: each round the player bets a colour and a card is
    /// drawn (the app's cheats DOS_ALWAYS / DOS_REVERSE make the guess right / wrong). A right guess
    /// doubles the stake; a wrong one loses it and offers what the round it was lost in names: some
    /// coins back (its reward value the percentage), double XP (the minutes), an undo or a buy-back
    /// (both bought).
    /// </summary>
    public class DosGame
    {
        public const int Rounds = 5;
        // Black suits first, then red.
        private static readonly string[] Suits = { "SPADES", "CLUBS", "HEARTS", "DIAMONDS" };
        private static readonly string[] LoseTypes = { "COINS", "UNDO", "BUY_BACK", "DOUBLE_XP" };
        private const string CoinsLoss = "COINS";
        public const string DoubleXpLoss = "DOUBLE_XP";
        public const int DoubleXpMinutes = 30;
        private const string Red = "RED";
        private const double CoinsBackShare = 0.1;

        public readonly string Token = Guid.NewGuid().ToString("N");
        public readonly double OriginalWin;
        public readonly List<string> Cards = new List<string>();
        public double Stake;
        public int Round;
        public LoseOption Lost;

        public DosGame(double win)
        {
            OriginalWin = Stake = win;
        }

        public DOSStartResponse Start()
        {
            return new DOSStartResponse
            {
                currentRoundIndex = Round,
                dosToken = Token,
                maxRoundsAmount = Rounds,
                originalWinAmount = OriginalWin,
                cardHistory = new List<string>(Cards)
            };
        }

        public DosBetResponse Bet(Random random, string cardType, string cheat)
        {
            if (Lost != null || Round >= Rounds)
            {
                throw new ServerError(ServerError.BadRequest, "the double-or-nothing game is over");
            }
            var win = cheat == "DOS_ALWAYS" || (cheat != "DOS_REVERSE" && random.Next(2) == 0);
            var card = Suits[(win == (cardType == Red) ? 2 : 0) + random.Next(2)];
            Cards.Add(card);
            if (win)
            {
                Round++;
                Stake *= 2;
            }
            else
            {
                var loseType = LoseTypes[Round % LoseTypes.Length];
                Lost = new LoseOption { loseType = loseType, coinsReward = (long)(OriginalWin * CoinsBackShare), rewardValue = (loseType == DoubleXpLoss ? DoubleXpMinutes : CoinsBackShare * 100).ToString() };
            }
            return new DosBetResponse { userWin = win, chosenCard = card, loseOption = Lost };
        }

        /// <summary>
        /// What ending the game pays: the stake if it is not lost, else (when collected) the coins
        /// a COINS loss gives back.
        /// </summary>
        public long Payout(bool collect)
        {
            return Lost == null ? (long)Stake : collect && Lost.loseType == CoinsLoss ? Lost.coinsReward : 0;
        }
    }
}
