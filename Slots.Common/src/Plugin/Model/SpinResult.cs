/*
 * Holds everything one spin produced: the visible reels, win lines and amounts, free spin and
 * re-spin counts, the bet, wilds, progressives, super stacks, mini game data and collapsing data.
 * It is a plain settable container that StartGameResponse holds as lastSpinResult and
 * SpinGameResponse carries as spinResult. Of all its members, only wildIconInfo does any work on
 * assignment, by normalizing the values it is given.
 */
using System.Collections.Generic;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.UserInfo;

namespace Slots.Common.Plugin.Model
{
    public class SpinResult
    {
        public List<List<int>> viewReels { get; set; }
        public List<WinLineResult> winLines { get; set; }
        public int freeSpins { get; set; }
        public int totalFreeSpins { get; set; }
        public int giftFreeSpins { get; set; }
        public int freeSpinsDuringGiftFreeSpinsCount { get; set; }
        public int reSpinCount { get; set; }
        public long winAmount { get; set; }
        public bool scatter { get; set; }
        public string scatterType { get; set; }
        public bool bonus { get; set; }
        public List<int> restoredIconsIndexes { get; set; }
        public Bet bet { get; set; }
        public Bet betMultiplier { get; set; }
        /// <summary>
        /// Assigning wildIds on this object rewrites the list's entries through WireValues, so long
        /// values that fit an int arrive as int.
        /// </summary>
        public WildIconInfo wildIconInfo { get; set; }
        public int freeSpinsMultiplier { get; set; }
        public List<ProgressiveState> progressiveStates { get; set; }
        /// <summary>
        /// Each entry also satisfies ISuperStack and adds a multiplier on top of it.
        /// </summary>
        public List<SuperStackWithMultiplier> superStacks { get; set; }
        public int bonusChoosenRoom { get; set; }
        public int linesCount { get; set; }
        public long freeSpinsAmount { get; set; }
        public bool nextSpinWillBeGift { get; set; }
        public BonusLobbyInfo bonusLobbyInfo { get; set; }
        public bool randomFreeSpins { get; set; }
        public bool randomWilds { get; set; }
        public int minigameId { get; set; }
        public double minigamePoolSize { get; set; }
        public List<Feature> features { get; set; }
        public int freeSpinModeId { get; set; }
        public int randomEventMultiplier { get; set; }
        public bool collapsing { get; set; }
        public long collapsingWinAmount { get; set; }
        public List<List<int>> extraIconsStatus { get; set; }
        public int increasingFreeSpinMultiplier { get; set; }
        public int lastScatterChoose { get; set; }
        /// <summary>
        /// Each entry pairs a reel position with an icon id, as defined in CollapsedIcon.
        /// </summary>
        public List<CollapsedIcon> previousCollapsedIcons { get; set; }
        public int regularSpinsMultiplier { get; set; }
        public int surpriseType { get; set; }
    }
}
