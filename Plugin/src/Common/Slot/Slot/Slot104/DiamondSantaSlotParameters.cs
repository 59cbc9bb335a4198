/*
 * Holds the slot's graphics parameters, with a property that picks a random entry from LowIcons.
 */
using System;
using System.Collections.Generic;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaSlotParameters : DefaultGraphicsSlotParams, ICustomBonusGraphicsSlotParams
    {
        public Int32 ExpandedWildId;
        public Int32 ExpandengWildId;
        public Int32 ExpandengWildIcon;
        public Int32 ExpandengWildBigIcon;
        public List<Int32> UpperIconsOrder;
        public List<Int32> LowIcons;
        public Int32 BigWildMask;

        public List<Int32> BonusIcons { get; set; }

        /// <summary>
        /// Throws when LowIcons is empty, since Next(0) returns 0 and index 0 is then out of range.
        /// </summary>
        public Int32 RandomLowIcon
        {
            get { return LowIcons[new Random().Next(LowIcons.Count)]; }
        }
    }
}
