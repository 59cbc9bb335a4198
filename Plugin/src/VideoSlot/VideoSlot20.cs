/*
 * Keeps the base video slot behavior and only moves the reel scene down by 5 units along Y, X
 * unchanged, when positioning for iPad.
 */
namespace Plugin.VideoSlot
{
    using Evtero.Scene;
    using Evtero.SceneV2;
    using Slots.Common;
    using Slots.Common.Plugin;
    using Slots.Common.Utils;

    public class VideoSlot20 : Plugin.VideoSlot.VideoSlotPlugin
    {
        public VideoSlot20(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession) : 
            base(20, gameService, userSettings, gameSession, false)
        {
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
            {
                slot.Scene.Model.Position = new Evtero.Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 5f);
            }
        }
    }
}
