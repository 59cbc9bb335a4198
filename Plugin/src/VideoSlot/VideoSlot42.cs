/*
 * Customizes slot 42 around the slot's additional videos. Create subscribes to the video start and
 * finish events, and Destroy unsubscribes the same handlers. While a video plays, a streamed icon
 * sound runs with it; Pause stops or resumes that sound and the stack video together. A free-spins
 * finish that arrives during a video is stored in afterAdditionalVideoAction and replayed when the
 * video finishes. Win-line sound choice and FindIndexOfIcon both skip the wild ids 2 and 3.
 */
namespace Plugin.VideoSlot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Evtero;
    using Evtero.AudioPlayers;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.Video;
    using NewReelsEngine;
    using Plugin.Loading;
    using Slots.Common;
    using Slots.Common.DeviceInfo;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;
    using Slots.Common.Utils;
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;
    using Evtero.Actions;

    internal class VideoSlot42 : VideoSlotPlugin
    {
        /// <summary>
        /// Icon ids treated as wild; they are skipped when choosing which icon a line or a line
        /// sound stands for.
        /// </summary>
        private readonly int[] wildIconIds = new[] { 2, 3 };

        /// <summary>
        /// True from OnAdditionalVideoStarted until OnAdditionalVideoFinished; OnFreeSpinsFinished
        /// defers itself while it is set.
        /// </summary>
        private bool additionalVideoIsPlaying;
        /// <summary>
        /// Streamed sound of the current additional video, empty when none, so Pause knows what to
        /// stop or resume.
        /// </summary>
        private string currentSoundName;
        /// <summary>
        /// Callback deferred until the additional video ends; OnAdditionalVideoFinished invokes it.
        /// </summary>
        private Action afterAdditionalVideoAction;

        public VideoSlot42(GameService gameService, UserSettings userSettings, GameSession gameSession)
            : base(42, gameService, userSettings, gameSession, true)
        {
        }

        private Slot42 CurrentSlot
        {
            // Holds because CreateSlot builds a Slot42; any other slot type would make the cast
            // throw.
            get { return (Slot42)m_slot; }
        }


        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
            {
                // Moves the scene down by 46 while keeping X.
                slot.Scene.Model.Position = new Evtero.Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 46);
            }
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot42(game, commonContentManager);
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            CurrentSlot.AdditionalVideoStarted += OnAdditionalVideoStarted;
            CurrentSlot.AdditionalVideoFinished += OnAdditionalVideoFinished;
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);

            if (CurrentSlot != null && CurrentSlot.StackVideo != null)
            {
                // Passes IsPaused rather than the argument, so the video follows the state the
                // base settled on.
                CurrentSlot.StackVideo.Pause(IsPaused);
            }

            // Runs even without a stack video, so a recorded video sound is still stopped or
            // resumed.
            OnAdditionalVideoPaused(IsPaused);
        }

        private void OnAdditionalVideoStarted(int iconId)
        {
            additionalVideoIsPlaying = true;
            // The name is recorded before the pause check, so a later Pause(false) can still start
            // it; icon 7 gives "_i_07".
            currentSoundName = string.Format("_i_{0:d2}", iconId);

            if (IsPaused)
            {
                return;
            }

            m_soundManager.PlayStreamedSound(currentSoundName);
        }

        private void OnAdditionalVideoPaused(bool pause)
        {
            // No video sound is active, so there is nothing to stop or resume.
            if (String.IsNullOrEmpty(currentSoundName))
            {
                return;
            }
            if (pause)
            {
                m_soundManager.StopStreamedSound(currentSoundName);
            }
            else
            {
                m_soundManager.PlayStreamedSound(currentSoundName);
            }
        }

        private void OnAdditionalVideoFinished()
        {
            additionalVideoIsPlaying = false;
            // Clearing the name stops later Pause calls from replaying a finished sound.
            currentSoundName = String.Empty;

            if (afterAdditionalVideoAction != null)
            {
                // additionalVideoIsPlaying is already false here, so a deferred
                // OnFreeSpinsFinished runs through instead of deferring again.
                afterAdditionalVideoAction();
            }

            if (CurrentSlot.PlayLinesSound)
            {
                // Calls the base directly because this class's override skips the lines sound
                // whenever a stack video exists.
                base.OnLinesAnimationsStarted();
            }
        }

        protected override void OnFreeSpinsFinished()
        {
            if (additionalVideoIsPlaying)
            {
                afterAdditionalVideoAction = OnFreeSpinsFinished;
                return;
            }

            // Cleared so the next video's finish does not run the free-spins finish a second time.
            afterAdditionalVideoAction = null;
            CurrentSlot.PlayLinesSound = false;

            base.OnFreeSpinsFinished();
        }

        /// <summary>
        /// Returns the first non-wild icon along the line, or the last scanned id if all are wild.
        /// With ReelsCount 5, pos 7 gives column 2, row 1, so viewReels[1][2] is read.
        /// </summary>
        protected override int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
        {
            var iconId = winIconInTheRow;

            foreach (var pos in line.icons)
            {
                var x = pos % Slot.ReelsCount;
                var y = pos / Slot.ReelsCount;

                iconId = m_spinResult.viewReels[y][x];
                if (!wildIconIds.Contains(iconId))
                {
                    return iconId;
                }
            }

            return iconId;
        }

        protected override void OnStartScatter(IScattterAction action)
        {
            // Finishes the scatter action at once, with no scatter presentation.
            action.Finish();
        }

        protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels, bool isExpandingWild)
        {
            if (IsFreeSpinsOnly())
            {
                return;
            }

            // The fallback 2 is used when every icon is wild; icons {2,3,5} give 5 and the sound
            // "_i_05".
            var id = 2;

            if (icons.Except(wildIconIds).Any())
            {
                id = icons.Except(wildIconIds).First();
            }

            m_soundManager.PlayStreamedSound(String.Format("_i_{0:00}", id));
        }

        protected override void OnLinesAnimationsStarted()
        {
            // With a stack video, the lines sound is started from OnAdditionalVideoFinished when
            // PlayLinesSound is set.
            if (CurrentSlot.StackVideo == null)
            {
                base.OnLinesAnimationsStarted();
            }
        }

        protected override void PlayStopPressedSound()
        {
        }

        public override void Destroy()
        {
            CurrentSlot.AdditionalVideoStarted -= OnAdditionalVideoStarted;
            CurrentSlot.AdditionalVideoFinished -= OnAdditionalVideoFinished;

            base.Destroy();
        }

        protected override void PlayFreeSpinsSound()
        {
            CreateAndPlayFreeSpinsSound();
        }

        protected override void StartFreeSpin()
        {
            // When gift free spins equal free spins and are above zero, a regular spin is started
            // instead of a free spin.
            if (m_spinResult.giftFreeSpins == m_spinResult.freeSpins && m_spinResult.giftFreeSpins > 0L)
            {
                StartSpin(SpinType.Regular);
            }
            else
            {
                base.StartFreeSpin();
            }
        }
    }
}
