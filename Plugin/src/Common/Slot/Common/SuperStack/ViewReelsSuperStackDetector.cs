/*
 * Finds one super stack by scanning the visible reel grid for a rectangle that passes the base
 * class's icon and win-line checks. Sizes are tried from widest to narrowest and, for each width,
 * from tallest to shortest, and the first match is returned, so a wider stack wins over a taller
 * one. A found wild stack takes its icon id from the win lines instead.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame.ReelNetAPI;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace Plugin.Common.Slot.Common.SuperStack
{
    internal class ViewReelsSuperStackDetector : BaseStackDetector
    {
        public ViewReelsSuperStackDetector(Size minStackSize, Size reelAreaSize,IList<int> wildIconIds)
            : base(minStackSize, reelAreaSize, wildIconIds)
        {
        }

        private SuperStackDescription GetSuperStackFromViewReels(List<IconInfo> viewReelsList, List<Line> winLines)
        {
            // Example: a 5x3 area with minimum 2x2 tries 5x3, 5x2, 4x3, 4x2, and so on down to
            // 2x2.
            for (var stackWidth = ReelAreaSize.Width; stackWidth >= MinStackSize.Width; stackWidth--)
            {
                for (var stackHeight = ReelAreaSize.Height; stackHeight >= MinStackSize.Height; stackHeight--)
                {
                    //reelsystem iteration
                    var horizontalIterationCount = ReelAreaSize.Width - stackWidth;
                    var verticalIterationCount = ReelAreaSize.Height - stackHeight;
                    // Positions go column by column, then row: for a 4x2 stack in a 5x3 area,
                    // (0,0), (0,1), (1,0), (1,1).
                    for (var horizontalIteration = 0; horizontalIteration <= horizontalIterationCount; horizontalIteration++)
                        for (var verticalIteration = 0; verticalIteration <= verticalIterationCount; verticalIteration++)
                        {
                            var selectedIcons = SelectIconSubgroup(viewReelsList, 
                                new Point(horizontalIteration, verticalIteration), new Size(stackWidth, stackHeight));
                            var iconId = GetSuperStackIconId(selectedIcons);
                            
                            // Rectangles whose id equals EmptyIconId or that fail the win-line
                            // check are skipped.
                            if (iconId == EmptyIconId || !WinLinesContainStackIcons(selectedIcons))
                                continue;
                            
                            if (IsWild(iconId))
                            {
                                iconId = GetIconIdForStackedWild(winLines, viewReelsList);
                            }
                            
                            var desc = new SuperStackDescription
                                           {
                                               Position = new Point(horizontalIteration, verticalIteration),
                                               Size = new Size(stackWidth, stackHeight),
                                               IconId = iconId
                                           };
                            desc.StackIcons.AddRange(selectedIcons);
                            desc.AdditionalIcons.AddRange(GetAdditionalStackItems(viewReelsList, desc));
                            return desc;
                        }
                }
            }
            // null means no rectangle matched down to MinStackSize.
            return null;
        }


        protected override SuperStackDescription[] GetSuperStacks(SpinResponse response)
        {
            var viewReelsList = ConvertViewReelsToPlainList(response.ViewReels);
            // Refreshed from this response before the search.
            WinLinesIconCollection = response.WinLines.SelectMany(p=> p.IconsIndexes).Distinct().ToList();
            var res = GetSuperStackFromViewReels(viewReelsList, response.WinLines);
            // A miss is reported as one default description, so callers always get a one-element
            // array.
            return res == null ? new[] { new SuperStackDescription() } : new[] { res };
        }
    }
}
