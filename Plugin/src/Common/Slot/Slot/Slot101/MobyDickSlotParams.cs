/*
 * Configures this slot with 4 rows, three super symbols, four wild icon descriptors, the shared
 * low-icon list and a single stacked icon. It then builds a MobyDickEnumerator from these
 * settings. Both the enumerator and the stacked-wild component read StackedIcons, so icon 2 is the
 * only icon they treat as stacked.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot101
{
    #region usings

    #endregion

    internal class MobyDickSlotParams : SymbolIconsSlotParams, IStackedIconsSlotParams
    {
        public List<IconDescr> StackedIcons { get; set; }

        public MobyDickSlotParams()
        {
            SlotRows = 4;
            SuperSymbols = new List<Symbol>
                               {
                                   new Symbol(MobyDickConstants.OrdinaryWhaleIcon, 4, 1),
                                   new Symbol(4, 2, 1),
                                   new Symbol(16, 4, 1)
                               };
            WildIcons = new List<IconDescr>
                            {
                                new IconDescr(2, 1),
                                new IconDescr(14, 1),
                                new IconDescr(15, 1),
                                new IconDescr(16, 4)
                            };
            LowIcons = MobyDickConstants.LowIcons;
            StackedIcons = new List<IconDescr>
                               {
                                   new IconDescr(2, 4)
                               };
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            // The enumerator receives this instance, from which it reads SlotColumns for its guard
            // array and StackedIcons for its stacked-icon list.
            return new MobyDickEnumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc, this);
        }
    }
}
