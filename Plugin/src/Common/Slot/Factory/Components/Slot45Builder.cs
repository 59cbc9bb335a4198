/*
 * Supplies only the slot parameters for a four-row expanding-wild game with long icons; every
 * other component comes from the CommonComponentsBuilder defaults.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using ReelsEngine;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot45Builder : CommonComponentsBuilder
    {
        #region Overrides of CommonComponentsBuilder

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Every wild icon (2, 13, 14) also appears in LongIcons with the same second value 3,
            // which is also the value given to Slot45WildEnumerator; icons 3 and 4 are long
            // without being wild.
            return new LongIconsSlotParams
            {
                SlotType = SlotType.ExpandingWild,
                SlotRows = 4,
                OffSet = 4,
                WildEnumerator = new Slot45WildEnumerator(3),
                WildIcons = new List<IconDescr>()
                {
                    new IconDescr(2, 3),
                    new IconDescr(13, 3),
                    new IconDescr(14, 3)
                },
                LongIcons = new List<IconDescr>()
                {
                    new IconDescr(2, 3),
                    new IconDescr(3, 3),
                    new IconDescr(4, 3),
                    new IconDescr(13, 3),
                    new IconDescr(14, 3)
                }
            };
        }

        #endregion
    }
}
