/*
 * Selectable video slot numbered 26. It creates Slot26 as its reel game, marks icon 3 as the
 * scatter and drives the scatter bonus audio. Background music starts with scatter processing, a
 * sound plays on each pick, and a finish sound replaces the music when the bonus ends. It also
 * shows a fixed pick prompt and moves the scene on iPad.
 */
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero.Content;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;

namespace Plugin
{
    public class VideoSlot26 : SelectableVideoSlot
    {
        public VideoSlot26(GameService gameService, UserSettings userSettings, GameSession gameSession)
            : base(26, gameService, userSettings, gameSession, true)
        {

        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot26(game, commonContentManager);
        }

        protected override int ScatterIconId
        {
            get { return 3; }
        }

        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            // Sounds come from the slot/scatter/sounds folder of the game's common package zip; if
            // Manager returns null, every scatter sound below is skipped.
            var sounds = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/scatter/sounds");
            m_scatterSoundManager = BaseSoundManager.Manager(m_game, StateType.VideoSlot, sounds);
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Play("bg_music", true);
            }
            base.OnStartScatterProcessing(action);
        }

        protected override void OnSelectScatterSlot(int selected)
        {
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Play("scatter");
            }
        }

        /// <summary>
        /// Empty override, so the base implementation doesn't run.
        /// </summary>
        protected override void OnChooseAnimationStarted()
        {
            
        }

        protected override string GetScatterInfoText()
        {
            return "PICK A GIFT!";
        }

        protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            if (m_scatterSoundManager != null)
            {
                // The background music is stopped before the finish sound starts, with the same
                // true flag that bg_music was started with.
                m_scatterSoundManager.Stop("bg_music");
                m_scatterSoundManager.Play("scatter_finish", true);
            }

            base.ScatterFinished(sender, e);
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
            {
                // Adds 40 to Y only; X is unchanged, and nothing happens when the slot has no
                // scene.
                slot.Scene.Model.Position = new Evtero.Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 40.0f);
            }
        }
    }
}
