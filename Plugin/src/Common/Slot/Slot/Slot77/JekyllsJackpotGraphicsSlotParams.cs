/*
 * Holds the graphics parameters for this slot: bonus and stacked icon lists, the fast-cash icon
 * id, and the wild id (2 by default) that replaces it on initial reels. CreateIconEnumerator wraps
 * a default enumerator sized by columns and rows, passing these parameters so StackedMap can read
 * StackedIcons.
 */
using System.Collections.Generic;
using ReelsEngine;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot77 {
    internal class JekyllsJackpotGraphicsSlotParams : DefaultGraphicsSlotParams, IStackedIconsSlotParams, ICustomBonusGraphicsSlotParams {
        public List<int> BonusIcons { get; set; }
        public List<IconDescr> StackedIcons { get; set; }
        public int FastCashId;
        public int SimpleWildId = 2;

        public override IIconEnumerator CreateIconEnumerator() {
            return new JekyllsJackpotActionIconEnumerator(new DefaultIconEnumerator(SlotColumns, SlotRows), this);
        }
    }
}
