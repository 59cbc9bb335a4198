/*
 * Turns the super stacks listed in a spin response into descriptions with position, size, icon,
 * multiplier and member icons, rather than searching the reels. Ordinal icon numbers are converted
 * to grid points row by row, and when the response has no stacks a single default description is
 * returned.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Common.SuperStack
{
    public class ResponseSuperStackDetector : BaseStackDetector
    {
        public ResponseSuperStackDetector(Size slotSize, IList<int> wildIconIds)
            : base(new Size(0, 0), slotSize, wildIconIds)
        {
        }

        protected override SuperStackDescription[] GetSuperStacks(SpinResponse response)
        {
            var stacks = response.SuperStacks;
            var reelsList = ConvertViewReelsToPlainList(response.ViewReels);
            // Refreshed before the empty check, so it reflects the current win lines even when
            // there are no stacks.
            WinLinesIconCollection = response.WinLines.SelectMany(p=> p.IconsIndexes).Distinct().ToList();
            if (stacks == null || stacks.Count == 0)
            {
                return new[] { new SuperStackDescription() };
            }
            return stacks.Select(s =>
                                     {
                                         // Only the first and last positions set the rectangle,
                                         // taken as its opposite corners: with width 5, ordinals 7
                                         // and 17 give (2,1) and (2,3), so size 1x3. An empty
                                         // IconPositions makes First throw.
                                         var fisrtIconPosition = GetIconPosition(s.IconPositions.First());
                                         var lastIconPosition = GetIconPosition(s.IconPositions.Last());
                                         var desc = new SuperStackDescription
                                                        {
                                                            Multiplier = s.Multiplier,
                                                            IconId = s.WinIcon,
                                                            Position = fisrtIconPosition,
                                                            Size = new Size(lastIconPosition.X - fisrtIconPosition.X + 1, lastIconPosition.Y - fisrtIconPosition.Y + 1)
                                                        };
                                         // First throws if no view icon has a listed ordinal.
                                         desc.StackIcons.AddRange(s.IconPositions.Select(p => reelsList.First(i => i.OrdinalNumber == p)));
                                         desc.AdditionalIcons.AddRange(GetAdditionalStackItems(reelsList, desc));
                                         return desc;
                                     }).ToArray();
        }

        private Point GetIconPosition(int ordinalNumber)
        {
            return new Point(ordinalNumber%ReelAreaSize.Width, ordinalNumber/ReelAreaSize.Width);
        }
    }

    public class SuperStackDescription : Plugin.VideoSlot.SuperStackDescription
    {
        public int Multiplier;
    }
}          
