/*
 * Sets up machine 16 by passing id 16 to its base class, moving the slot scene 6 units down on
 * iPad and building a standard footer with the contest overlay drawn above it on iPad.
 */
using Evtero;
using Evtero.Scene;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
    public class VideoSlot16 : VideoSlotWithDoubleGame
    {
        public VideoSlot16(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(16, gameService, userSettings, gameSession, false)
        {
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            // A slot without a scene is left where it is.
            if (slot.Scene != null)
            {
                // On iPad the slot scene is moved 6 units down.
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 6);
            }
        }

        protected override Footer CreateFooter(SlotsGame game, SceneObject slotScene, IContentManager cm)
        {
            var footer = new Footer(game, cm, true);

            // The footer's draw order is read once here, so a later change to it is not followed
            // by the contest overlay.
            if (Utils.IsIPad)
            {
                // Keeps the contest overlay one step above the footer on iPad.
                ContestSceneObject.DrawOrder = footer.Scene.DrawOrder + 1;
            }

            return footer;
        }
    }
}
