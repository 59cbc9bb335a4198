using System.Collections.Generic;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot111
{
    internal static class Slot111Helper
    {
        /// <summary>
        /// Ids above this one are the progressive icons; the restored reels never show them.
        /// </summary>
        public const int LAST_ORDINARY_ICON_ID = 11;

        public const int WILD_ICON_ID = 2;

        public static bool IsProgressiveIcon(int iconId)
        {
            return iconId > LAST_ORDINARY_ICON_ID;
        }

        /// <summary>
        /// True when one of the first progressive state's checkpoints asks to start the bonus game,
        /// the same rule as Slot 86's.
        /// </summary>
        public static bool IsProgressiveGameReceived(List<ProgressiveState> states)
        {
            return Slot86.Slot86Helper.IsProgressiveGameReceived(states);
        }

        /// <summary>
        /// The wild expands over its whole reel, so a win line crosses an expanded wild when one of
        /// its cells lies on a reel that shows the wild. Icon indexes count row by row
        /// (row * reels + reel); the view reels are rows of reels.
        /// </summary>
        public static bool IsExpandedWildOnWinLines(List<WinLineResult> winLines, List<List<int>> viewReels)
        {
            if (winLines == null || viewReels == null || viewReels.Count == 0)
                return false;

            int reelCount = viewReels[0].Count;
            foreach (var line in winLines)
            {
                foreach (var index in line.icons)
                {
                    int reel = index % reelCount;
                    foreach (var row in viewReels)
                    {
                        if (row[reel] == WILD_ICON_ID)
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
