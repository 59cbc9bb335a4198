using Plugin.Common.Slot.Slot.Slot68;

namespace Plugin.Common.Slot.Slot.Slot111
{
    /// <summary>
    /// The progress meter of this game: the first progressive icon (12) flies to the meter. The
    /// progressive game itself is the bonus mini-game Slot111StartBonusComponent starts, so the
    /// meter builds no game of its own.
    /// </summary>
    internal class Slot111ProgressiveComponent : ProgressiveComponent
    {
        public Slot111ProgressiveComponent()
            : base(new Slot68ProgressiveNameConvention(), "slot/item.object", Slot111Helper.LAST_ORDINARY_ICON_ID + 1, 0)
        {
        }
    }
}
