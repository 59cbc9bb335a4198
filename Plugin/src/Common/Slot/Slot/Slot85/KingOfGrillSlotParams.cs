/*
 * Graphics params for King of Grill. Icons 2 and 11–21 are declared wild, each built with a second
 * IconDescr argument of 1. Icon enumeration comes from a KingOfGrillIconEnumerator sized by the
 * slot's columns and rows. The 11–21 range covers the ids KingOfGrillManDto reads.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot85
{
    internal class KingOfGrillSlotParams : DefaultGraphicsSlotParams
    {
        public KingOfGrillSlotParams()
        {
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
                new IconDescr(21, 1)
            };
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new KingOfGrillIconEnumerator(SlotColumns, SlotRows);
        }
    }
}
