/*
 * Finds stacked icon groups on a spin's visible reels: derived classes build them in
 * GetSuperStacks, and GetSuperStack returns the first. The helpers flatten the reel grid into a
 * row-major list whose OrdinalNumber is also the key for win-line checks. They cut rectangles from
 * that list and choose the one icon id a group stands for, with wilds filling in. They also test
 * positions against WinLinesIconCollection, which is not assigned here, so derived classes must
 * fill it before any win-line check.
 */
using System;
using System.Collections.Generic;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using Plugin.VideoSlot;
using System.Linq;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;








namespace Plugin.Common.Slot.Common.SuperStack
{
    public abstract class BaseStackDetector
    {
        /// <summary>
        /// Sentinel returned when a group cannot be represented by a single icon id.
        /// </summary>
        protected const int EmptyIconId = -1;

        protected Size MinStackSize;
        protected Size ReelAreaSize;

        private readonly IList<int> WildIconIds;

        protected List<int> WinLinesIconCollection;

        protected abstract SuperStackDescription[] GetSuperStacks(SpinResponse response);

        protected BaseStackDetector(Size minStackSize, Size reelAreaSize, IList<int> wildIconIds)
        {
            MinStackSize = minStackSize;
            ReelAreaSize = reelAreaSize;
            WildIconIds = wildIconIds;
        }

        public SuperStackDescription GetSuperStack(SpinResponse response)
        {
            // First throws if the derived class returns an empty array.
            return GetSuperStacks(response).First();
        }

        protected List<IconInfo> ConvertViewReelsToPlainList(List<List<int>> viewReels)
        {
            var result = new List<IconInfo>();

            for (var reelId = 0; reelId < viewReels.Count; reelId++)
            {
                for (var iconId = 0; iconId < viewReels[reelId].Count; iconId++)
                {
                    // The ordinal is row-major: with 5 reels, the icon on reel 2, row 1 gets
                    // 1*5+2=7, so sorting by it lists the top row left to right, then the next
                    // row.
                    result.Add(new IconInfo
                    {
                        IconId = viewReels[reelId][iconId],
                        ReelId = reelId,
                        RowId = iconId,
                        OrdinalNumber = iconId * viewReels.Count + reelId
                    });
                }
            }

            result = result.OrderBy(p => p.OrdinalNumber).ToList();

            return result;
        }

        
        
        
        
        /// <summary>
        /// Expects a row-major list with ReelAreaSize.Width entries per row. For Width 5, position
        /// (1,0) and a 2x3 group it takes indexes 1-2, 6-7 and 11-12, and GetRange throws if a
        /// range runs past the end of the list.
        /// </summary>
        protected List<IconInfo> SelectIconSubgroup(List<IconInfo> sourceList, Point position, Size subGroupSize)
        {
            var result = new List<IconInfo>();

            for (var index = position.Y; index < position.Y + subGroupSize.Height; index++)
            {
                result.AddRange(sourceList.GetRange(position.X + index * ReelAreaSize.Width, subGroupSize.Width));
            }

            return result;
        }
        
        /// <summary>
        /// A group made of one id returns that id, even a wild. Otherwise wilds are dropped, so {7,
        /// wild} gives 7 and {7, 8, wild} gives EmptyIconId, while a mix of different wilds only
        /// gives the first configured wild.
        /// </summary>
        protected int GetSuperStackIconId(List<IconInfo> iconsList)
        {
            if (iconsList == null || !iconsList.Any())
            {
                return EmptyIconId;
            }

            var iconIdsList = iconsList.Select(p => p.IconId).Distinct().ToList();

            if (iconIdsList.Count == 1)
            {
                return iconIdsList[0];
            }

            var diffIconIds = iconIdsList.Except(WildIconIds).ToList();

            switch (diffIconIds.Count)
            {
                case 0:
                    return GetWildIcon();
                case 1:
                    return diffIconIds[0];
                default:
                    return EmptyIconId;
            }
        }

        /// <summary>
        /// An empty stack passes, since All is true when there are no elements.
        /// </summary>
        protected bool WinLinesContainStackIcons(IEnumerable<IconInfo> stack)
        {
            return stack.All(p => IsWinLineIcon(p.OrdinalNumber));
        }

        private bool IsWinLineIcon(int drawId)
        {
            return WinLinesIconCollection.Contains(drawId);
        }

        protected bool IsWild(int iconId)
        {
            return WildIconIds.Contains(iconId);
        }

        protected int GetIconIdForStackedWild(List<Line> winLines, List<IconInfo> viewReels)
        {
            // Picks the top-paying line, breaking ties by the most icon indexes. Its indexes
            // address the plain list, and the first non-wild icon on that line wins, else the
            // first wild id; Max throws when winLines is empty.
            var stackIconId = GetWildIcon();

            var maxWinAmount = winLines.Max(p => p.WinAmount);

            var superwildLineIcons = winLines.Where(p => p.WinAmount == maxWinAmount)
                .OrderByDescending(p => p.IconsIndexes.Count).First().IconsIndexes
                .Select(p => viewReels[p].IconId).Except(WildIconIds).ToList();

            if (superwildLineIcons.Count > 0)
            {
                stackIconId = superwildLineIcons[0];
            }

            return stackIconId;
        }

        /// <summary>
        /// Returns icons outside the stack that carry the stack's icon id or a wild and also sit on
        /// a win line.
        /// </summary>
        protected IEnumerable<IconInfo> GetAdditionalStackItems(IEnumerable<IconInfo> iconList,
            SuperStackDescription superStackDescription)
        {
            var result = new List<IconInfo>();

            var surroundingStackItems = iconList.Except(superStackDescription.StackIcons).ToList();

            if (surroundingStackItems.Count > 0)
            {
                result.AddRange(surroundingStackItems.Where(p => IconIsSurroundingForStack(p, superStackDescription)));
            }

            return result;
        }

        private bool IconIsSurroundingForStack(IconInfo icon, SuperStackDescription superStackDescription)
        {
            return ((icon.IconId == superStackDescription.IconId) || IsWild(icon.IconId)) &&
                   IsWinLineIcon(icon.OrdinalNumber);
        }

        /// <summary>
        /// Throws if no wild ids were configured.
        /// </summary>
        private int GetWildIcon()
        {

            return WildIconIds[0];
        }
    }
}
