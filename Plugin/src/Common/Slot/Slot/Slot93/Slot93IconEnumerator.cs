/*
 * Replaces every composite icon in the spun reels with icon 3 before the long-icon base enumerator
 * sees them. The caller's lists are changed in place.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using System.Collections.Generic;

    using ReelsEngine;

    using Slot.Slot57;

    internal class Slot93IconEnumerator : LongIconEnumerator
    {
        public Slot93IconEnumerator(int reelCount, int lineCount, List<IconDescr> longIcons) : 
            base(reelCount, lineCount, longIcons)
        {
        }

        public override void SetSpinedReels(List<List<int>> spinedReels)
        {
            // Unlike IconConverter, which changes only edge rows, this rewrites every row.
            this.CorrectSpinnedReels(spinedReels);
            base.SetSpinedReels(spinedReels);
        }

        private void CorrectSpinnedReels(List<List<int>> spinedReels)
        {
            for (int reel = 0; reel < spinedReels.Count; reel++)
            {
                for (int line = 0; line < spinedReels[reel].Count; line++)
                {
                    if (spinedReels[reel][line] == Slot93Constants.COMPOSITE_ICON_ID)
                    {
                        spinedReels[reel][line] = 3;
                    }
                }
            }
        }
    }
}
