/*
 * Finds the largest rectangular block of matching icons on a spin's visible reel grid that also
 * lies on winning lines, and describes it as a super stack. GetSuperStack flattens the grid into
 * row-major IconInfo records. It then scans candidate rectangles from the full area down to
 * minStackSize, asking GetSuperStackIconId for a common icon and checking every cell against
 * IconOrdinalPositionMap. The first match wins: a wild stack takes its id from the top win line,
 * and matching icons outside the block are gathered as additional icons. IconOrdinalPositionMap
 * must be filled before GetSuperStack is called, since several checks index into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Slots.Common.Plugin.Model;

using Evtero;

namespace Plugin.VideoSlot
{
    public class SuperStackDetector
    {
        /// <summary>
        /// Sentinel returned by GetSuperStackIconId when a rectangle has no single stack icon;
        /// GetSuperStack tests against it.
        /// </summary>
        private const int EmptyIconId = -1;

        #region Fields

        /// <summary>
        /// Smallest rectangle the search will try; width and height are each lowered down to these
        /// bounds.
        /// </summary>
        private Size minStackSize;
        /// <summary>
        /// Grid dimensions: Width is the number of icons per row and also the stride used to
        /// compute ordinals, and Height is the number of rows read from viewReels.
        /// </summary>
        private Size reelAreaSize;
        /// <summary>
        /// Ids that count as wild; the first one is the fallback id for an all-wild stack.
        /// </summary>
        private IList<int> wildIconIds;

        #endregion

        /// <summary>
        /// key - order number of icon on reel area, value - id of icon from win lines at that position
        /// </summary>
        public SortedDictionary<int, int> IconOrdinalPositionMap { get; set; }

        public SuperStackDetector(Size minStackSize, Size reelAreaSize, IList<int> wildIconIds)
        {
            this.minStackSize = minStackSize;
            this.reelAreaSize = reelAreaSize;
            this.wildIconIds = wildIconIds;
        }

        public SuperStackDescription GetSuperStack(SpinResult spinResult)
        {
            var plainIconViewReels = ConvertViewReelsToPlainList(spinResult.viewReels);
            if (plainIconViewReels == null)
            {
                return null;
            }

            // Widths are tried before heights, both from largest down, so a 5x2 block is preferred
            // over a 4x3 one; with a 5x3 area and a 2x2 minimum, widths run 5 to 2 and heights 3
            // to 2 for each width.
            for (var viewAreaWidth = reelAreaSize.Width; viewAreaWidth >= minStackSize.Width; viewAreaWidth--)
            {
                for (var viewAreaHeight = reelAreaSize.Height; viewAreaHeight >= minStackSize.Height; viewAreaHeight--)
                {
                    var maxXToMoveWin = reelAreaSize.Width - viewAreaWidth;
                    var maxYToMoveWin = reelAreaSize.Height - viewAreaHeight;

                    // Offsets are bounded so the rectangle stays inside the grid, and at each size
                    // the match with the smallest x, then smallest y, is returned first.
                    for (var winToMoveX = 0; winToMoveX <= maxXToMoveWin; winToMoveX++)
                    {
                        for (var winToMoveY = 0; winToMoveY <= maxYToMoveWin; winToMoveY++)
                        {
                            var iconsGroup = SelectIconSubgroup(plainIconViewReels, new Point(winToMoveX, winToMoveY), new Size(viewAreaWidth, viewAreaHeight));
                            var stackIconId = GetSuperStackIconId(iconsGroup);
                            if (stackIconId != EmptyIconId && WinLinesContainAllStackIcons(iconsGroup))
                            {
                                // replace wild icon
                                if (IsWild(stackIconId))
                                {
                                    // A stack of wild icons is reported under a non-wild id taken
                                    // from the best win line when that line has one.
                                    stackIconId = GetIconIdForStackedWild(spinResult);
                                }

                                var superStack = new SuperStackDescription()
                                                     {
                                                         Position = new Point(winToMoveX, winToMoveY),
                                                         Size = new Size(viewAreaWidth, viewAreaHeight),
                                                         IconId = stackIconId
                                                     };
                                superStack.StackIcons.AddRange(iconsGroup);
                                // Additional icons are computed after StackIcons is filled,
                                // because they are found by excluding those icons.
                                superStack.AdditionalIcons.AddRange(GetAdditionalStackItems(plainIconViewReels, superStack));

                                return superStack;
                            }
                        }
                    }
                }
            }
            return null;
        }

        private bool IsWild(int iconId)
        {
            return wildIconIds.Contains(iconId);
        }

        /// <summary>
        /// Picks the win line with the highest winAmount, breaking ties by the largest icon count
        /// and then by list order. It maps that line's positions to icon ids and returns the first
        /// non-wild id, or the first wild id if every id is wild.
        /// </summary>
        private int GetIconIdForStackedWild(SpinResult spinResult)
        {
            var iconIdForStacked = wildIconIds.First();
            var winLines = spinResult.winLines;

            var wildWinAmount = winLines.Max(p => p.winAmount);
            var winLineIconIds = winLines.Where(p => p.winAmount == wildWinAmount).OrderByDescending(p => p.icons.Count).First().icons.Select(
                lineIconsPosition => IconOrdinalPositionMap[lineIconsPosition]).ToList();

            // if WinLine contains non wild icon - use it
            if (winLineIconIds.Any(p => !wildIconIds.Contains(p)))
            {
                iconIdForStacked = winLineIconIds.First(p => !wildIconIds.Contains(p));
            }

            return iconIdForStacked;
        }

        private IEnumerable<IconInfo> GetAdditionalStackItems(List<IconInfo> iconList, SuperStackDescription superStackDescription)
        {
            var additionalIcons = new List<IconInfo>();
            // Selecting from the origin with the full area size yields every grid icon, so the
            // result is all icons minus the stack.
            var iconsInViewArea = SelectIconSubgroup(iconList, new Point(0, 0), reelAreaSize);
            var iconsNotFromStack = iconsInViewArea.Except(superStackDescription.StackIcons).ToList();
            if (iconsNotFromStack.Count > 0)
            {
                additionalIcons.AddRange(iconsNotFromStack.Where(p => IconIsSurroundingForStack(p, superStackDescription)));
            }
            return additionalIcons;
        }

        // wild and 'correct' non relevant stack icons
        private bool IconIsSurroundingForStack(IconInfo icon, SuperStackDescription superStackDescription)
        {
            // An icon qualifies when it matches the stack id or is wild, and the map shows that
            // same id at its ordinal, meaning it lies on a win line.
            return (icon.IconId == superStackDescription.IconId || IsWild(icon.IconId)) && IconOrdinalPositionMap[icon.OrdinalNumber] == icon.IconId;
        }

        private bool WinLinesContainAllStackIcons(IEnumerable<IconInfo> stack)
        {
            // True only if, for every icon, the map records the same id at its ordinal as the grid
            // shows.
            return stack.All(p => IconOrdinalPositionMap[p.OrdinalNumber] == p.IconId);
        }

        private List<IconInfo> ConvertViewReelsToPlainList(List<List<int>> viewReels)
        {
            if (viewReels == null)
            {
                return null;
            }

            var viewReelsIconList = viewReels;
            if (viewReelsIconList.Count == 0)
            {
                return null;
            }

            var plaintText = new List<IconInfo>();
            // The outer index of viewReels is read as RowId and the inner index as ReelId; only
            // the first reelAreaSize.Height rows are used, and a null row makes the method return
            // null.
            for (var i = 0; i < reelAreaSize.Height; i++)
            {
                var row = viewReelsIconList[i];
                if (row == null)
                {
                    return null;
                }
                var rowID = i;
                // Ordinals are row-major: with Width 5, row 2 and reel 3 get 2*5+3 = 13, which is
                // the key looked up in IconOrdinalPositionMap.
                plaintText.AddRange(row.Select((t, j) => new IconInfo
                                                             {
                                                                 IconId = t,
                                                                 ReelId = j,
                                                                 RowId = rowID,
                                                                 OrdinalNumber = (rowID * reelAreaSize.Width + j)
                                                             }));
            }
            return plaintText;
        }

        private List<IconInfo> SelectIconSubgroup(List<IconInfo> sourceList, Point position, Size subGroupSize)
        {
            var iconSubgroup = new List<IconInfo>();
            for (var i = position.Y; i < (position.Y + subGroupSize.Height); i++)
            {
                // Copies one slice per row; for position (1,2) and size 3x2 on a width-5 grid this
                // takes indices 11 to 13 and 16 to 18. It assumes every row holds exactly Width
                // icons.
                iconSubgroup.AddRange(sourceList.GetRange(position.X + i * reelAreaSize.Width, subGroupSize.Width));
            }
            return iconSubgroup;
        }

        private int GetSuperStackIconId(List<IconInfo> iconsList)
        {
            if (iconsList == null || !iconsList.Any())
            {
                return EmptyIconId;
            }

            var dictinctIconIDs = iconsList.Select(p => p.IconId).Distinct().ToList();

            // A uniform group, including one made only of wild icons, yields that id.
            if (dictinctIconIDs.Count() == 1)
            {
                return dictinctIconIDs.First();
            }

            var distinctNotWildIds = dictinctIconIDs.Except(wildIconIds).ToArray();

            // Wilds stand in for a single other icon: {4, wild} gives 4, while {4, 5, wild} gives
            // EmptyIconId.
            if (distinctNotWildIds.Length != 1)
            {
                return EmptyIconId;
            }

            return distinctNotWildIds.First();
        }
    }
}
