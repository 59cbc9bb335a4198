/*
 * Supplies Halloween-specific slot parameters. The icon enumerator gets the low icons. The reel
 * config is shifted up by one row less than the tallest super symbol, so those symbols have room
 * above the visible rows.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot97
{
    class HalloweenSlotParams : DefaultGraphicsSlotParams
    {
        public int ProgressIcon;
        public int ProgressAdditionalIcon;
        public int MagicOrbIcon;
        public int StickyWildIcon;
        public List<int> LowIcons;

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new HalloweenIconEnumerator(SlotColumns, SlotRows, SuperSymbols, LowIcons);
        }

        public override IReelsConfig CreateReelConfig(SceneObject so)
        {
            // The cast requires the base class to return a DefaultReelsConfig.
            var config = (DefaultReelsConfig)base.CreateReelConfig(so);
            // Max needs at least one super symbol. A tallest symbol of height 3 gives upHeight 2,
            // and with SymbolSize.Y 100 the offset becomes (0, -200).
            var upHeight = SuperSymbols.Max(symbol => symbol.Height) - 1;
            config.Offset = new Vector2D(0, -config.SymbolSize.Y * upHeight);
            return config;
        }
    }
}
