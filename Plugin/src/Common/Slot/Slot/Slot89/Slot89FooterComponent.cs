/*
 * Lineless footer for this slot that overrides the Win handler with an empty body, so win messages
 * cause no footer reaction.
 */
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Slot.Slot89
{
    class Slot89FooterComponent : FooterWithoutLinesComponent
    {
        public override void Handle(Win message){ }
    }
}
