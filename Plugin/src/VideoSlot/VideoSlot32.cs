/*
 * Sets up slot 32 as a plain video slot plugin. It differs from the base in two ways: the
 * free-spin intro popup is always shown dimmed, and the slot scene is moved down on tablets.
 */
using Evtero;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.VideoSlot
{
    public class VideoSlot32 : VideoSlotPlugin
    {
        /// <summary>
        /// Passes game id 32 to the base constructor; no other setup happens here.
        /// </summary>
        public VideoSlot32(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(32, gameService, userSettings, gameSession, true)
        {
        }

        /// <summary>
        /// Always dimmed, and the caller's state name is ignored.
        /// </summary>
        protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
        {
            // Only the action and the dim flag are passed on, so the base method falls back to its
            // own default state name.
            base.ShowFreeSpinIntroPopup(action, true);
        }

        /// <summary>
        /// X is kept and only Y grows, so a Y of 100 becomes 130. A slot with no scene is skipped.
        /// </summary>
        protected override void FixSlotPositionForIpad(Slot slot)
        {
            // Moves the slot down 30 units on tablets.
            if (slot.Scene != null)
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 30);
        }
    }
}
