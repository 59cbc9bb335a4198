/*
 * Registers slot machine 9 as a plain VideoSlotPlugin: the constructor passes 9 and the services
 * to the base class, and CreateSlot supplies a Slot9 built from the game and shared content
 * manager.
 */
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;

namespace Plugin.VideoSlot
{
    public class VideoSlot9 : VideoSlotPlugin
    {
        public VideoSlot9(GameService gameService, UserSettings userSettings, GameSession gameSession): base(9, gameService, userSettings , gameSession, false)
        {
        }

        protected override Slot CreateSlot(SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            return new Slot9(game, commonContentManager);
        }
    }
}
