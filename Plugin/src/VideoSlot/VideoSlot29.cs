/*
 * Matches the base slot's flow to additional videos that Slot29 plays. Each such video streams an
 * icon clip while it runs, and when it finishes the base line animations start. The line
 * animations are held back while a stack video exists. A free-spins finish that arrives while an
 * additional video plays is deferred: a callback is stored and runs when the video ends. Scatter
 * handling is skipped while free spins are in progress.
 */
namespace Plugin.VideoSlot
{
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;
    using Evtero.AudioPlayers;
    using Evtero.Content;
    using Evtero.Events;
    using Slots.Common;
    using Slots.Common.Plugin;
    using System;

    public class VideoSlot29 : Plugin.VideoSlot.VideoSlotPlugin
    {
        private StreamingPlayer m_song;
        private bool freeSpinsInProgress;
        private bool additionalVideoIsPlaying;
        /// <summary>
        /// Deferred call, set only while an additional video plays, that reruns OnFreeSpinsFinished
        /// when the video finishes.
        /// </summary>
        private Action AfterAdditionalVideoAction;

        public VideoSlot29(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession) : 
            base(0x1d, gameService, userSettings, gameSession, true)
        {
        }

        private Slot29 Slot
        {
            get
            {
                return (Slot29) this.m_slot;
            }
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot29(game, commonContentManager);
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            this.Slot.AdditionalVideoStarted += new Action<int>(this.OnAdditionalVideoStarted);
            this.Slot.AdditionalVideoFinished += new Action(this.OnAdditionalVideoFinished);
        }

        private void OnAdditionalVideoStarted(int iconId)
        {
            this.additionalVideoIsPlaying = true;
            // With iconId 7 the format "d2" gives "_i_07".
            string name = string.Format("_i_{0:d2}", iconId);
            this.m_soundManager.PlayStreamedSound(name, false);
        }

        private void OnAdditionalVideoFinished()
        {
            this.additionalVideoIsPlaying = false;
            if (this.AfterAdditionalVideoAction != null)
            {
                // This reruns OnFreeSpinsFinished; with the playing flag now false, it clears this
                // field and calls the base method.
                this.AfterAdditionalVideoAction();
            }
            // Calls the base method directly, bypassing the override's StackVideo check.
            base.OnLinesAnimationsStarted();
        }

        protected override void FixSlotPositionForIpad(Slot slot)
        {
        }

        protected override void OnFreeSpinsStarted()
        {
            base.OnFreeSpinsStarted();
            this.freeSpinsInProgress = true;
        }

        protected override void OnFreeSpinsFinished()
        {
            this.freeSpinsInProgress = false;
            // While an additional video is playing, the base finish is postponed instead of run.
            if (this.additionalVideoIsPlaying)
            {
                this.AfterAdditionalVideoAction = new Action(this.OnFreeSpinsFinished);
            }
            else
            {
                this.AfterAdditionalVideoAction = null;
                base.OnFreeSpinsFinished();
            }
        }

        protected override void OnStartScatter(IScattterAction action)
        {
            if (this.freeSpinsInProgress)
            {
                action.Finish();
            }
            else
            {
                base.OnStartScatter(action);
            }
        }

        protected override void ShowFreeSpinIntroPopup(IScattterAction action, bool isDimmed = false, string nameState = null)
        {
            // The intro is always shown dimmed and without a state name, whatever the caller
            // passed.
            base.ShowFreeSpinIntroPopup(action, true, null);
        }

        protected override void OnLinesAnimationsStarted()
        {
            if (this.Slot.StackVideo == null)
            {
                base.OnLinesAnimationsStarted();
            }
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);
            if (this.m_slot != null)
            {
                // Line actions are switched off while paused and back on when resumed.
                this.m_slot.ActivateLinesAction(!pause);
                this.Slot.Pause(pause);
            }
        }

        public override void Destroy()
        {
            this.Slot.AdditionalVideoStarted -= new Action<int>(this.OnAdditionalVideoStarted);
            this.Slot.AdditionalVideoFinished -= new Action(this.OnAdditionalVideoFinished);
            if (this.m_song != null)
            {
                this.m_song.Dispose();
                this.m_song = null;
            }
            base.Destroy();
        }
    }
}
