/*
 * A plain data holder with no logic beyond its constructor. Spin providers fill it, and the rest
 * of the engine reads it.
 */
using System.Collections.Generic;
using Slots.Common.Plugin.Model;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// One spin's result as the reels game reads it; the server's spin result is converted into it.
    /// ViewReels holds one list per reel, top row first.
    /// </summary>
    public class SpinResponse
    {
        /// <summary>
        /// Bet has a private setter, so nothing outside this class can replace it. Converters fill
        /// Bet.Id and Bet.Value on the instance made here instead of assigning a new BetInfo.
        /// </summary>
        public SpinResponse()
        {
            Bet = new BetInfo();
        }

        /// <summary>
        /// Every list and object property except Bet starts as null until a converter sets it, so
        /// readers should check for null, as ScatterActionPlanBuilder does for win lines.
        /// </summary>
        public List<List<int>> ViewReels { get; set; }
        public List<Line> WinLines { get; set; }
        public FreeSpin FreeSpins { get; set; }
        public int CurrentFreeSpins { get; set; }
        public int TotalFreeSpins { get; set; }
        public int freeSpinModeId { get; set; }
        public int giftFreeSpins { get; set; }
        public bool IsNextSpinWillBeGift { get; set; }
        public int IncreasingFreeSpinMultiplier { get; set; }
        public int FreeSpinsMultiplier { get; set; }
        public long FreeSpinsAmount { get; set; }
        public long WinAmount { get; set; }
        public long CollapsingWinAmount { get; set; }
        public bool IsCollapsing { get; set; }
        public List<CollapsedIcon> PreviousCollapsedIcons { get; set; }
        public int ReSpinCount { get; set; }
        public bool IsScatter { get; set; }
        public string ScatterType { get; set; }
        public int miniGameId { get; set; }
        public bool IsBonus { get; set; }
        public int BonusNumber { get; set; }
        public int RandomEventMultiplier { get; set; }
        public int regularSpinsMultiplier { get; set; }
        public int ExperienceMultiplier { get; set; }
        public List<ProgressiveState> ProgressiveStates { get; set; }
        public BetInfo Bet { get; private set; }
        public int LinesCount { get; set; }
        public List<int> WildPositions { get; set; }
        public List<SuperStack> SuperStacks { get; set; }
        public bool FiveInRow { get; set; }
        public string WinType { get; set; }
        public RateStatus RateStatusEnum { get; set; }
        public LevelRewards LevelRewards { get; set; }
    }
}
