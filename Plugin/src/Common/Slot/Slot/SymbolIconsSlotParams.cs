/*
 * Graphics slot params that create a symbol enumerator with a random low-icon correction, and that
 * shift the reel layout up to make room for the tallest super symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evtero;
using Evtero.Scene;


using ReelsEngine;

namespace Plugin.Common.Slot.Slot
{
    internal class SymbolIconsSlotParams : DefaultGraphicsSlotParams
    {
        public List<int> LowIcons = new List<int>();
        private readonly Random _random = new Random();

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new SymbolEnumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc);
        }

        /// <summary>
        /// The index is ignored; the result is a random entry from LowIcons, which must not be
        /// empty.
        /// </summary>
        protected int CorrectionFunc(int index)
        {
            int randomIndex = _random.Next(0, LowIcons.Count);
            return LowIcons[randomIndex];
        }

        public override IReelsConfig CreateReelConfig(SceneObject so)
        {
            var config = (DefaultReelsConfig)base.CreateReelConfig(so);

            // SuperSymbols must be non-empty for Max. Heights of 1, 2 and 3 give 2, so the reels
            // move up by twice the symbol height.
            int maxSymbolHeight = SuperSymbols.Max(symbol => symbol.Height) - 1;
            config.Offset = new Vector2D(0.0f, -config.SymbolSize.Y * maxSymbolHeight);

            return config;
        }
    }
}
