/*
 * Runs a video slot whose free spins are split into an intro and an outro stage driven by Slot12
 * events. Regular free-spin handling is held back until the intro event fires, and the base
 * popup-closed handling waits until the outro event fires. Each spin also plays a looping
 * background track and a start sound, each chosen by its own rolling counter.
 */
using ValvoRix.Infrastructure.Sound;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;

namespace Plugin.VideoSlot
{
    public class VideoSlot12 : VideoSlotPlugin
    {
        /// <summary>
        /// Number of looping spin background tracks cycled through: spin_bg_1 to spin_bg_4.
        /// </summary>
        private const int MAX_SPIN_LOOPED_SOUNDS = 4;
        /// <summary>
        /// Number of spin start sounds cycled through: spin_start_1 to spin_start_5.
        /// </summary>
        private const int MAX_LOOPED_SOUNDS = 5;

        /// <summary>
        /// True from the start of free spins until Slot12 reports the intro finished. OnFreeSpin
        /// does nothing while it is set.
        /// </summary>
        private bool m_awaitingForFreeSpinsIntro;

        private int m_spinLoopedSoundCounter;
        private int m_spinSoundCounter;

        public VideoSlot12(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings,
            GameSession gameSession) : base(12, gameService, userSettings, gameSession, false)
        {
        }

        /// <summary>
        /// On iPad the slot scene is moved 6 units down, but only once it has a scene.
        /// </summary>
        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
            {
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 6);
            }
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            // On iPad the contest object gets draw order 100.
            if (Utils.IsIPad)
            {
                ContestSceneObject.DrawOrder = 100;
            }
        }

        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot12(game, commonContentManager);
        }

        protected override Footer CreateFooter(SlotsGame game, SceneObject slotScene, IContentManager cm)
        {
            return new Footer12(game, ((Slot12)m_slot).FreeSpinsScene, cm);
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);

            if (m_slot != null)
            {
                ((Slot12)m_slot).Pause(pause);
            }
        }

        protected override void OnFreeSpinsStarted()
        {
            var slot = ((Slot12)m_slot);

            base.OnFreeSpinsStarted();

            // Switches the slot into free-spin mode. The first real free spin waits until
            // FreeSpinsIntroFininshed runs.
            slot.SetFreeSpinsMode(true, m_scene, m_soundManager);

            m_awaitingForFreeSpinsIntro = true;
            slot.FreeSpinsIntroFininshed += FreeSpinsIntroFininshed;
        }

        protected override void OnFreeSpinsFinished()
        {
            ((Footer12)m_footer).OnFreeSpinsFinished();
            ((Slot12)m_slot).FreeSpinsOutroFininshed += FreeSpinsOutroFininshed;

            base.OnFreeSpinsFinished();

            ((Slot12)m_slot).SetFreeSpinsMode(false, m_scene, m_soundManager);
        }

        protected override void OnFreeSpin()
        {
            if (!m_awaitingForFreeSpinsIntro)
            {
                base.OnFreeSpin();
            }
        }

        protected override void OnBeforeLinesAnimation(IBeforeLinesAnimationAction action)
        {
            if (AreFreeSpinsRunning())
            {
                ((Slot12)m_slot).PlayFreeSpinIconsAnimations(m_spinResult.viewReels, action.Finish, m_soundManager);
            }
            else
            {
                base.OnBeforeLinesAnimation(action);
            }
        }

        protected override void OnStartBonusGame(IBonusAction action)
        {
            // Free-spin bonus backgrounds are hidden before a bonus game that starts while free
            // spins are running.
            if(((Slot12)m_slot).GetFreespinsRunning())
                ((Slot12) m_slot).HideBonusBackgrounds();

            base.OnStartBonusGame(action);
        }

        /// <summary>
        /// Unsubscribes so later intros don't run this again, clears the wait flag and starts the
        /// first free spin. It then resets the footer win to 0 and refreshes balance, bets and
        /// lines.
        /// </summary>
        private void FreeSpinsIntroFininshed()
        {
            ((Slot12)m_slot).FreeSpinsIntroFininshed -= FreeSpinsIntroFininshed;

            m_awaitingForFreeSpinsIntro = false;

            base.OnFreeSpin();

            var footer = ((Footer12) m_footer);
            footer.OnFreeSpinsStarted();
            footer.SetWin(0);
            m_footer.SetBalance(_gameSession.CurrentCoins);

            UpdateBetsAndLines();
        }

        /// <summary>
        /// Unsubscribes and runs the base popup-closed handling that the override below holds back.
        /// </summary>
        private void FreeSpinsOutroFininshed()
        {
            ((Slot12)m_slot).FreeSpinsOutroFininshed -= FreeSpinsOutroFininshed;

            base.OnFreeSpinsPopupClosed();
        }

        /// <summary>
        /// Passes the popup close to the slot, which starts its outro, unless the plugin is already
        /// disposed.
        /// </summary>
        protected override void OnFreeSpinsPopupClosed()
        {
            if (IsDisposed)
            {
                return;
            }

            ((Slot12)m_slot).OnFreeSpinsPopupClosed();
        }

        /// <summary>
        /// Returns an icon id for the win line, not a position. For each position it reads the
        /// view-reel icon. If the reel in that column shows a 2 or 3 anywhere, the last such id
        /// replaces it. The walk stops at the first position whose result is neither 2 nor 3. If
        /// the line has no positions, the passed-in value comes back unchanged.
        /// </summary>
        protected override int FindIndexOfIcon(WinLineResult line, int winIconInTheRow)
        {
            var winViewReels = m_spinResult.viewReels;

            foreach (var winLineIndex in line.icons)
            {
                // Positions are numbered row by row; with 5 reels, index 7 is row 1, column 2.
                int column = winLineIndex % Slot.ReelsCount;
                int row = winLineIndex / Slot.ReelsCount;

                winIconInTheRow = winViewReels[row][column];

                var displayedIcons = m_slot.ReelsSceneObjects[column].DisplayedIcons;

                foreach (var icon in displayedIcons)
                {
                    if ((icon == 2) || (icon == 3))
                        winIconInTheRow = icon;
                }

                if ((winIconInTheRow != 2) && (winIconInTheRow != 3))
                {
                    break;
                }
            }

            return winIconInTheRow;
        }

        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            base.OnEnterState(videoSlotPluginState);

            // Each spin moves both counters on, wrapping back to 1. After four spins the
            // background counter goes from 4 to 1, while the start counter reaches 5 before
            // wrapping.
            if (videoSlotPluginState == VideoSlotPluginState.Spin && m_soundManager != null)
            {
                ++m_spinLoopedSoundCounter;

                if (m_spinLoopedSoundCounter > MAX_SPIN_LOOPED_SOUNDS)
                {
                    m_spinLoopedSoundCounter = 1;
                }
                ++m_spinSoundCounter;

                if (m_spinSoundCounter > MAX_LOOPED_SOUNDS)
                {
                    m_spinSoundCounter = 1;
                }
                m_soundManager.PlayStreamedSound("spin_bg_" + m_spinLoopedSoundCounter, true);
                m_soundManager.PlayStreamedSound("spin_start_" + m_spinSoundCounter, false);
            }
        }
    }
}
