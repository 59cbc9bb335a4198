/*
 * Sets four rows and a single wild, IconDescr(2, 1). It also supplies a DragonChaseIconEnumerator
 * sized by the columns and rows.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot81
{
    internal class DragonChaseSlotsParams : DefaultGraphicsSlotParams
    {
        public DragonChaseSlotsParams() 
        {
            SlotRows = 4;
            WildIcons = new List<IconDescr>() { new IconDescr(2, 1) };
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new DragonChaseIconEnumerator(SlotColumns, SlotRows);
        }
    }
}
