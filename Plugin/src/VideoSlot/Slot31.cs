/*
 * Slot subclass that only forwards its constructor arguments to the base and adds no behavior of
 * its own.
 */
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;

using Content = Evtero.Content;
using Slots.Common.Plugin.Model;
using Slots.Common;
using Plugin.Common;

namespace Plugin.VideoSlot
{
    class Slot31 : Slot
    {
        public Slot31(SlotsGame game, Content.IContentManager commonContentManager)
            : base(game, commonContentManager)
        {
        }
    }
}
