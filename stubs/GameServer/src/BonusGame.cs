// Game server stand-in (see Server): a machine's pick bonus game, as the server deals it.
using System;
using System.Collections.Generic;
using Slots.Common.Plugin.Model;

namespace GameServer
{
    /// <summary>
    /// A pick bonus opened by a spin: each round shows items worth 0..5 times the total bet, the
    /// player picks one; a pick worth 0 or the last round closes it, and its win goes to the coins.
    /// </summary>
    public class BonusGame
    {
        private const int ItemsPerRound = 5;
        private const int MaxItemMultiplier = 5;
        public const int Rounds = 3;
        private const string LossCheat = "round1_loss";
        private const string WinCheat = "NormalWin";

        public int GameSubTypeId;
        public long TotalBet;
        public int Round;
        public long TotalWin;
        public bool Closed;

        /// <summary>
        /// The state without a pick (the bonus starting or being restored).
        /// </summary>
        public BonusLevelResponse State()
        {
            return Response(new List<int>(), -1, 0);
        }

        /// <summary>
        /// A pick; the app's cheats round1_loss and NormalWin make the picked item worth 0 or more.
        /// </summary>
        public BonusLevelResponse Pick(Random random, int selection, string cheat)
        {
            var icons = new List<int>();
            for (var i = 0; i < Math.Max(ItemsPerRound, selection + 1); i++)
            {
                icons.Add(random.Next(MaxItemMultiplier + 1));
            }
            if (cheat == LossCheat || cheat == WinCheat)
            {
                icons[Math.Max(selection, 0)] = cheat == LossCheat ? 0 : 1 + random.Next(MaxItemMultiplier);
            }
            var levelAmount = icons[Math.Max(selection, 0)] * TotalBet;
            Round++;
            TotalWin += levelAmount;
            Closed = levelAmount == 0 || Round >= Rounds;
            return Response(icons, selection, levelAmount);
        }

        private BonusLevelResponse Response(List<int> icons, int selection, long levelAmount)
        {
            return new BonusLevelResponse
            {
                icons = icons,
                userSelection = selection,
                levelAmount = levelAmount,
                amount = TotalWin,
                totalWin = TotalWin,
                totalbet = TotalBet,
                isWinning = levelAmount > 0,
                bonusLevel = Round,
                bonusRound = Round,
                bonusMaxLevel = Rounds,
                bonusState = Closed ? "CLOSED" : "OPEN",
                bonusWinSum = TotalWin
            };
        }
    }
}
