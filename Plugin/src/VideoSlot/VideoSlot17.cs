/*
 * Runs video slot 17 on the base plugin with its own Slot17 reels, moving the slot scene down on
 * iPad.
 */
using Slots.Common.Plugin;
using Slots.Common;
using Evtero.Content;
using Evtero;
using Evtero.Scene;

namespace Plugin.VideoSlot
{
    public class VideoSlot17 : VideoSlotPlugin
    {
        public VideoSlot17(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(17, gameService, userSettings, gameSession, false)
        {
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot17(game, commonContentManager);
        }

        /// <summary>
        /// On iPad the slot scene is moved 6 units down; nothing happens while the scene is still
        /// null.
        /// </summary>
        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
            {
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 6);
            }
        }
    }
}
