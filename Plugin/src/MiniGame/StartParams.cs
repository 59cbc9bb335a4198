using Slots.Common.Lobby.Model.Games;

namespace Plugin.MiniGame
{
    /// <summary>
    /// Settings passed to a minigame when it starts; IsRestored means the round resumes from a
    /// saved server response.
    /// </summary>
    public class StartParams
    {
        public bool IsRestored;
        public int ProgressiveBonusId;
        public GameFeature Bet;
        public int LinesCount;
        public int StartRound;
        public bool IsReplayBonusGame;
        public string GamePicUrlPattern;

        // The round that ends with the bonus, handed back with ShowNormalEvent.
        public bool isFreespinRound;
        public long winAmount;
        public long roundId;
    }

    /// <summary>
    /// Результат игры
    /// </summary>
    public class FinishResult
    {
        public readonly double totalWin; //Всего выиграно
        public readonly double initialBet; //Ставка начальная
        public readonly bool isWinning; // Флаг показывающий, выиграл ли игрок
        public readonly bool isLooped;


        /// <summary>
        /// The player has won when anything was won.
        /// </summary>
        public FinishResult(double totalWin, double initialBet)
            : this(totalWin, initialBet, totalWin > 0)
        {
        }

        /// <summary>
        /// isLooped defaults to true when the caller does not give it.
        /// </summary>
        public FinishResult(double totalWin, double initialBet, bool isWinning, bool isLooped = true)
        {
            this.totalWin = totalWin;
            this.initialBet = initialBet;
            this.isWinning = isWinning;
            this.isLooped = isLooped;
        }

        /// <summary>
        /// Only totalWin and initialBet are printed; isWinning and isLooped are left out.
        /// </summary>
        public override string ToString()
        {
            return "FinishResult[" +
                   "totalWin=" + totalWin + ", " +
                   "initialBet=" + initialBet + "]";
        }
    }
}
