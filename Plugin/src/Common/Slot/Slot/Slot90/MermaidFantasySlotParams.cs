/*
 * Slot parameters for a 7-row, 6-column layout with offset 5. They list long icons and wild icons
 * as IconDescr pairs and build the game's icon enumerator from those values.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasySlotParams:LongIconsSlotParams 
    {
        public MermaidFantasySlotParams()
        {
            SlotRows = 7;
            SlotColumns = 6;
            OffSet = 5;
            LongIcons = new List<IconDescr>
                {
                   new IconDescr(1, 2),
                   new IconDescr(3, 6),
                   new IconDescr(4, 6),
                   new IconDescr(5, 6)
                };
            WildIcons = new List<IconDescr>
                {
                   new IconDescr(2, 1),
                   new IconDescr(15, 1)
                };
        }
        /// <summary>
        /// Passes columns before rows, along with the long icon list and offset, so the enumerator
        /// gets exactly what the constructor set.
        /// </summary>
        public override IIconEnumerator CreateIconEnumerator()
        {
            return new MermaidFantasyIconEnumerator(SlotColumns, SlotRows, LongIcons, OffSet);
        }
    }
}
