/*
 * Slot parameters with four rows and wild icons 2 and 12. The icon enumerator it creates gets the
 * grid size and those wild indexes, so the random faceless substitute is never a wild.
 */
using Evtero.Scene;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot87
{
    class WildGrizzlySlotParams : DefaultGraphicsSlotParams
    {
        public WildGrizzlySlotParams()
        {
            SlotRows = 4;
            WildIcons = new List<ReelsEngine.IconDescr>
            {
                new ReelsEngine.IconDescr(2, 1),
                new ReelsEngine.IconDescr(12, 1)
            };
        }

        public override ReelsEngine.IIconEnumerator CreateIconEnumerator()
        {
            return new WildGrizzlyIconEnumerator(SlotColumns, SlotRows, WildIcons.Select(i => i.IconIndex).ToList());
        }
    }
}
