/*
 * Tunes slot 31: max-lines updates never show lines, the free-spin intro is always dimmed, and
 * spin sounds alternate while the stop sound is silent. Gift free spins hide the free-spins
 * background, and the iPad layout moves the slot 38 units down.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.VideoSlot
{
    public class VideoSlot31 : VideoSlotPlugin
    {
        /// <summary>
        /// Counts spins so the sound alternates: even counts play the first entry and odd counts
        /// the second.
        /// </summary>
        private int spinCounter = 0;
        private readonly string[] SpinSounds = new[] { "reels_spin_02a", "reels_spin_02b" };

        public VideoSlot31(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(31, gameService, userSettings, gameSession, true)
        {
        }

        protected override void UpdateMaxLines(bool showLines = true)
        {
            base.UpdateMaxLines(false);
        }

        protected override Slot CreateSlot(SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            return new Slot31(game, commonContentManager);
        }

        protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
        {
            // Forces dimming and drops the given state name.
            base.ShowFreeSpinIntroPopup(action, true);
        }

        protected override void PlaySpinSpund()
        {
            m_soundManager.PlayStreamedSound(SpinSounds[spinCounter % 2], true);
            spinCounter++;
        }
        protected override void PlayStopPressedSound()
        {
            //empty - no sound
        }

        protected override void UpdateFreeSpins()
        {
            base.UpdateFreeSpins();
            // Overrides the background visibility set by the base whenever gift free spins are
            // present.
            if (m_spinResult.giftFreeSpins > 0)
                m_slot.FreeSpinsBgVisibility(false);
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 38);
        }
    }
}
