using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot92
{
    /// <summary>
    /// Four rows with offset 2. Every listed long icon spans two cells, while wild icon 2 spans
    /// one.
    /// </summary>
    class BeerFestGraphicsSlotParams : LongIconsSlotParams
    {
        public BeerFestGraphicsSlotParams()
        {
            SlotRows = 4;
            OffSet = 2;

            LongIcons = new List<IconDescr>
			{
				new IconDescr(3, 2), // Ordinary Wild
                new IconDescr(4, 2), // Cloning wild
                new IconDescr(5, 2), // Sticky wild
                new IconDescr(6, 2),
				new IconDescr(7, 2),  // Random cloning icon
                new IconDescr(13, 2), // Ordinary Wild
                new IconDescr(14, 2), // Cloning Wild
                new IconDescr(15, 2), // Sticky wild
                new IconDescr(27, 2) // RandomCloningWild
			};

            WildIcons = new List<IconDescr>
			{
				new IconDescr(2, 1), // Ordinary Wild
				new IconDescr(13, 2), // Ordinary Wild
				new IconDescr(14, 2), // Cloning Wild
				new IconDescr(15, 2), // Sticky wild
                new IconDescr(27, 2) // RandomCloningWild
			};
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new BeerFestIconEnumerator(SlotColumns, SlotRows, LongIcons);
        }
    }
}
