/*
 * Supplies a Slot88IconEnumerator built from the slot's column and row counts.
 */
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot88
{
    internal class Slot88GraphicsSlotParams : DefaultGraphicsSlotParams
    {
        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot88IconEnumerator(SlotColumns, SlotRows);
        }
    }
}
