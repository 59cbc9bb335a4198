/*
 * Slot 93 layout with four rows and one long icon, COMPOSITE_ICON_ID, spanning two cells.
 * CreateIconEnumerator passes these settings to Slot93IconEnumerator.
 */
using ReelsEngine.BaseGame;
using ReelsEngine;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot93
{
    class Slot93SlotParams : LongIconsSlotParams
    {
        public Slot93SlotParams()
        {
            SlotRows = 4;
            LongIcons = new List<IconDescr> { new IconDescr(Slot93Constants.COMPOSITE_ICON_ID, 2) };
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot93IconEnumerator(SlotColumns, SlotRows, LongIcons);
        }
    }
}
