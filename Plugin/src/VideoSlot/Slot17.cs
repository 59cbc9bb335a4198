/*
 * A reel slot that only passes "slot/lines_config35.json" as its line configuration and keeps
 * every other behaviour of the base.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene.Resource;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Animation = Evtero.Scene.Resource.Animation;

namespace Plugin.VideoSlot
{
    public class Slot17 : SlotCustomLines
    {
        public Slot17(SlotsGame game, IContentManager commonContentManager) : base(game, commonContentManager, "slot/lines_config35.json")
        {
        }
    }
}
