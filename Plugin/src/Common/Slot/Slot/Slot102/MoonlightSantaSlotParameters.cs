/*
 * Holds this slot's icon groups and secret-symbol settings. It builds its icon enumerator by
 * wrapping the default one in a SecretSymbolIconEnumerator that reads these parameters as its
 * secret-symbol settings.
 */
using System;
using System.Collections.Generic;
using Evtero;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class MoonlightSantaSlotParameters : DefaultGraphicsSlotParams, ICustomBonusGraphicsSlotParams, ISecretSymbolSlotParameters
    {
        public int StickyIconId;
        public List<int> PlusOneIcons;
        public List<int> GoldSantaIcons;
        public List<int> UpperStaticIcons;
        /// <summary>
        /// The initial-reel enumerator draws replacement icons from this list.
        /// </summary>
        public List<int> LowIcons;
        public List<int> BonusIcons { get; set; }
        public int SecretIconId { get; set; }
        public int SecretIconsEntry { get; set; }
        public int SecretIconsOffset { get; set; }
        public float SubstituteDelay { get; set; }
        public Func<int, int> SecretToIcon { get; set; }
        
        public override IIconEnumerator CreateIconEnumerator()
        {
            return new SecretSymbolIconEnumerator(
                base.CreateIconEnumerator(),
                this);
        }
    }
}
