/*
 * Builds this slot on the base video slot plugin and returns the base free-spins results popup
 * unchanged from its override.
 */
namespace Plugin.VideoSlot
{
    using Evtero;
    using Evtero.Actions;
    using Evtero.AudioPlayers;
    using Evtero.Scene;
    using Evtero.Video;
    using Plugin.Common;
    using Plugin.Common.Slot.Events;
    using Slots.Common;
    using Slots.Common.Events;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;

    public class VideoSlot25 : Plugin.VideoSlot.VideoSlotPlugin
    {
        public VideoSlot25(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession) : 
            base(0x19, gameService, userSettings, gameSession, true)
        {
        }

        protected override FreeSpinsResultsPopup CreateFreeSpinsResultsPopup()
        {
            return base.CreateFreeSpinsResultsPopup();
        }
    }
}
