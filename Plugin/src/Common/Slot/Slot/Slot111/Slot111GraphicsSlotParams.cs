using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot111
{
    /// <summary>
    /// The reels of this game are filled by the enumerator that mixes in the mystery symbol the
    /// reels game picks after each request.
    /// </summary>
    internal class Slot111GraphicsSlotParams : DefaultGraphicsSlotParams
    {
        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot111IconEnumerator(SlotColumns, SlotRows);
        }
    }
}
