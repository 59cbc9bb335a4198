/*
 * Configures slot machine 0x16 on top of the selectable video slot base. Create hides the
 * "freespins_blur" object, and CreateSlot builds a Slot22 whose scatter animation start plays
 * "scatter_icon". Destroy unhooks both scatter animation handlers before the base teardown. During
 * a scatter, a sound manager is built from the common package. ScatterFinished then starts the
 * "free_spins_result_bg" loop, and OnScatterPopupRemoved stops it and plays "scatter_end" before
 * the pending switch to Idle. GetIconUri swaps the art for icons 1 and 5.
 */
namespace Plugin.VideoSlot
{
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;
    using Evtero;
    using Evtero.Actions;
    using Evtero.AudioPlayers;
    using Evtero.Content;
    using Evtero.Scene;
    using Slots.Common;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;
    using System;

    /// <summary>
    /// Slot machine 0x16. Scatter is icon 5. Scatter sounds come from "slot/sounds", and a
    /// result-music loop plays until the popup closes.
    /// </summary>
    public class VideoSlot22 : SelectableVideoSlot
    {
        private SceneObject m_freeSpinsPopupScene;

        public VideoSlot22(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession) : 
            base(0x16, gameService, userSettings, gameSession, false)
        {
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            this.m_scatterObj = base.Scene.FindById<SceneObject>("freespins_blur");
            // The blur object starts hidden. Only the base class touches m_scatterObj after this.
            Utils.SetVisibility(this.m_scatterObj, false);
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            // Handlers are unhooked in Destroy through the same delegates.
            Slot22 slot = new Slot22(game, commonContentManager);
            // Finished is subscribed to an empty handler, so only the start of the scatter
            // animation produces a sound.
            slot.ScatterAnimationStarted += new Action(this.OnScatterAnimationStarted);
            slot.ScatterAnimationFinished += new Action(this.OnScatterAnimationFinished);
            return slot;
        }

        protected override bool NeedsScatterInfoBorder()
        {
            return false;
        }

        protected override string GetScatterInfoText()
        {
            return "";
        }

        protected override void OnSelectScatterSlot(int selected)
        {
        }

        protected override void OnChooseAnimationStarted()
        {
        }

        /// <summary>
        /// Loads scatter sounds from the common package before the base processing uses them.
        /// </summary>
        protected override void OnStartScatterProcessing(IScattterAction action)
        {
            PackageInfo packageInfo = new PackageInfo(this.GetGameCommonPacakgeName() + ".zip", "slot/sounds");
            // A new manager is built on every scatter, so each scatter loads sounds from the
            // package's "slot/sounds" folder before the base call uses m_scatterSoundManager.
            this.m_scatterSoundManager = BaseSoundManager.Manager(this.m_game, StateType.VideoSlot, packageInfo);
            base.OnStartScatterProcessing(action);
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);
            // The slot is paused too, but only once CreateSlot has set m_slot. Before that, only
            // the base state is paused.
            if (this.m_slot != null)
            {
                ((Slot22) this.m_slot).Pause(pause);
            }
        }

        protected override void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            base.ScatterFinished(sender, e);
            if (this.m_soundManager != null)
            {
                // The second argument keeps the result music looping until OnScatterPopupRemoved
                // stops it by the same name.
                this.m_soundManager.PlayStreamedSound("free_spins_result_bg", true);
            }
        }

        /// <summary>
        /// Moves to Idle only after "scatter_end" finishes. If that sound can't play, it moves at
        /// once.
        /// </summary>
        protected override void OnScatterPopupRemoved()
        {
            if (this.m_soundManager != null)
            {
                // The loop is stopped first, so the result music and "scatter_end" never overlap.
                this.m_soundManager.StopStreamedSound("free_spins_result_bg");
                StreamingPlayer player = this.m_soundManager.PlayStreamedSound("scatter_end", false);                
                if (player != null)
                {
                    // The switch runs from the player's finish callback, so Idle is delayed by the
                    // full length of "scatter_end".
                    player.PlayingFinished += () => this.SwitchToStatePending(VideoSlotPluginState.Idle);
                }
                else
                {
                    base.SwitchToStatePending(VideoSlotPluginState.Idle);
                }
            }
            else
            {
                // Without a sound manager, no sound is stopped or played, but the state still
                // moves to Idle.
                base.SwitchToStatePending(VideoSlotPluginState.Idle);
            }
        }

        private void OnScatterAnimationStarted()
        {
            if (this.m_soundManager != null)
            {
                // This is a streamed, non-looping sound that starts each time the slot raises
                // ScatterAnimationStarted.
                this.m_soundManager.PlayStreamedSound("scatter_icon", false);
            }
        }

        private void OnScatterAnimationFinished()
        {
        }

        /// <summary>
        /// Swaps icons 1 and 5 so icon art matches this machine's scatter id. For example, a
        /// request for 5 loads 1's image.
        /// </summary>
        public override Uri GetIconUri(int iconId)
        {
            // Only ids 1 and 5 are remapped. Any other id, for example 3, passes to the base
            // unchanged.
            if (iconId == 5)
            {
                iconId = 1;
            }
            else if (iconId == 1)
            {
                iconId = 5;
            }
            return base.GetIconUri(iconId);
        }

        public override void Destroy()
        {
            if (this.m_freeSpinsPopupScene != null)
            {
                this.m_freeSpinsPopupScene.Dispose();
            }
            if (this.m_slot != null)
            {
                ((Slot22) this.m_slot).ScatterAnimationStarted -= new Action(this.OnScatterAnimationStarted);
                ((Slot22) this.m_slot).ScatterAnimationFinished -= new Action(this.OnScatterAnimationFinished);
            }
            base.Destroy();
        }

        protected override int ScatterIconId
        {
            get
            {
                // The scatter is reported as 5, and GetIconUri turns 5 into icon 1's image.
                return 5;
            }
        }
    }
}
