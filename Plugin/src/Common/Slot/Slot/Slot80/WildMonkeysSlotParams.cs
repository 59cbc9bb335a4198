/*
 * Slot parameters for Wild Monkeys: a fixed list of wild icons and the game's own icon enumerator.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysSlotParams : DefaultGraphicsSlotParams
    {
        public WildMonkeysSlotParams()
        {
            // Fourteen icon ids are wild, 2 and every id from 11 through 23, all with the same
            // second argument 1.
            WildIcons = new List<IconDescr>
            {
                new IconDescr(2, 1), 
                new IconDescr(11, 1), 
                new IconDescr(12, 1), 
                new IconDescr(13, 1), 
                new IconDescr(14, 1), 
                new IconDescr(15, 1), 
                new IconDescr(16, 1), 
                new IconDescr(17, 1), 
                new IconDescr(18, 1), 
                new IconDescr(19, 1), 
                new IconDescr(20, 1), 
                new IconDescr(21, 1), 
                new IconDescr(22, 1), 
                new IconDescr(23, 1), 
            };
        }
        
        public override IIconEnumerator CreateIconEnumerator()
        {
            // The enumerator is sized from the configured column and row counts.
            return new WildMonkeysIconEnumerator(SlotColumns, SlotRows);
        }
    }
}
