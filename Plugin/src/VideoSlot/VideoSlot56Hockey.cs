/*
 * Slot 56 keeps all base behaviour except the tablet layout, where the slot scene is moved down.
 */
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.VideoSlot
{
    public class VideoSlot56Hockey : VideoSlotPlugin
    {
        public VideoSlot56Hockey(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(56, gameService, userSettings, gameSession,true)
        {
        }

        /// <summary>
        /// X is kept and only Y grows, so a Y of 100 becomes 122. A slot with no scene is skipped.
        /// </summary>
        protected override void FixSlotPositionForIpad(Slot slot)
        {
            // Moves the slot down 22 units on tablets.
            if (slot.Scene != null)
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 22);
        }
    }
}
