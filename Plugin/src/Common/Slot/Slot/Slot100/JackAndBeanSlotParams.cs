/*
 * Slot params for this slot: four integer respin ids and a static offset, a BonusIcons list that
 * fulfils ICustomBonusGraphicsSlotParams, and a JackAndBeanIconEnumerator that receives these
 * params itself.
 */
using System.Collections.Generic;
using Evtero.SceneV2.Resource;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot100
{
    class JackAndBeanSlotParams : SymbolIconsSlotParams, ICustomBonusGraphicsSlotParams
    {
        public int RespinWildId;
        public int RespinEmptyWildId;
        public int RespinIconId;
        public int RespinAnimId;
        public int RespinStaticOffset;

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new JackAndBeanIconEnumerator(SlotColumns, SlotRows, SuperSymbols, this.CorrectionFunc, this);
        }

        public List<int> BonusIcons { get; set; }
    }
}
