/*
 * Slot parameters that build a big-icon enumerator from the last spin result and shift the reels
 * config vertically.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot {
    class BigIconsSlotParams: DefaultGraphicsSlotParams {
        public List<List<int>> LastSpinResult {
            get; set;
        }

        public int OffSet {
            get; set;
        }

        public int[] SymbolReels {
            get; set;
        }

        public override IIconEnumerator CreateIconEnumerator() {
            // SymbolReels is passed as the only entry of an outer array.
            return new BigIconEnumerator(SlotColumns, SlotRows, SuperSymbols, LastSpinResult, new []{SymbolReels});
        }

        public override IReelsConfig CreateReelConfig(SceneObject so) {
            var defaultReelsConfig = base.CreateReelConfig(so) as DefaultReelsConfig;
            
            // Moves the reels up by OffSet symbol heights: a SymbolSize.Y of 100 and an OffSet of
            // 2 give an offset of (0, -200).
            defaultReelsConfig.Offset = new Vector2D(0, -defaultReelsConfig.SymbolSize.Y * OffSet);
            
            return defaultReelsConfig;
        }
    }
}
