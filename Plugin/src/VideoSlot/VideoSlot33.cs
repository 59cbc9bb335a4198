/*
 * Slot 33: free spins without a scatter show an intro popup, and any other scatter action ends at
 * once. Entering Spin alternates between two reel sounds. _totalLastTime tracks the last seen
 * total of free spins, so the counter can show how many were just added and the free-spins sound
 * can be lowered during win-line animation while that total has changed.
 */
using Evtero;
using Evtero.Input;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using System.Collections.Generic;
namespace Plugin.VideoSlot
{
    public class VideoSlot33 : VideoSlotPlugin
    {
        /// <summary>
        /// Last seen total of free spins; set from the start config in Init and reset to 0 when
        /// free spins end.
        /// </summary>
        private double _totalLastTime;
        /// <summary>
        /// Toggled on each spin so the reel sound alternates.
        /// </summary>
        private bool _isFirstSound = true;
        public VideoSlot33(GameService gameService, UserSettings userSettings, GameSession gameSession)
            : base(33, gameService, userSettings, gameSession, true)
        {
        } 
        

        protected override void OnStartScatter(IScattterAction action)
        {
            if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
            {
                
                // A first award when the total equals the remaining free spins, otherwise an
                // addition.
                var str = m_spinResult.totalFreeSpins == m_spinResult.freeSpins ? "freespins" : "freespins_add";
                action.Line.StopVideo();
                 ShowFreeSpinIntroPopup(action, false, str);
            }
            else
            {
                // No scatter handling in any other case: the action is finished at once.
                action.Finish();
            }
        }

        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            if (videoSlotPluginState == VideoSlotPluginState.Spin)
            {
                // The name is read before the toggle, so the first spin plays reels_spin_1 and the
                // next reels_spin_2.
                m_soundManager.PlayStreamedSound(GetReelsSpinSoundName(), true);
                _isFirstSound = !_isFirstSound;
            }
            base.OnEnterState(videoSlotPluginState);
        }

        protected override void OnFreeSpinsFinished()
        {
            base.OnFreeSpinsFinished();
            _totalLastTime = 0;
        }

        protected override void Init(StartGameResponse config)
        {
            base.Init(config);
            _totalLastTime = m_spinResult.totalFreeSpins;
        }

        /// <summary>
        /// Shows newly added spins once: with a last total of 10 and a new total of 15 it returns 5
        /// and stores 15, and later calls with 15 return 15.
        /// </summary>
        protected override string GetFreeSpinsCounter()
        {
            if (_totalLastTime == m_spinResult.totalFreeSpins) return _totalLastTime.ToString();
            var fs = m_spinResult.totalFreeSpins - _totalLastTime;
            _totalLastTime = m_spinResult.totalFreeSpins;
            return fs.ToString();            
        }

        private string GetReelsSpinSoundName()
        {
            return _isFirstSound ? "reels_spin_1" : "reels_spin_2";
        }

        protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons,
            List<List<int>> viewReels,
            bool isExpandingWild)
        {
            // Halves the free-spins sound while the total differs from the last seen one; the stop
            // handler restores full volume.
            if (_totalLastTime != m_spinResult.totalFreeSpins && m_freeSpinsSound !=null) 
                m_freeSpinsSound.Volume = 0.5f;
            base.OnWinLineAnimationStarted(icons, resultWinLineIcons, viewReels, isExpandingWild);
        }

        protected override void OnWinLineAnimationStoped(int[] icons, List<int> resultWinLineIcons, List<List<int>> viewReels)
        {
            base.OnWinLineAnimationStoped(icons, resultWinLineIcons, viewReels);
            if (m_freeSpinsSound != null)
                m_freeSpinsSound.Volume = 1;
        }        

        protected override void FixSlotPositionForIpad(Slot slot)
        {
            // Moves the slot scene 38 units down for the iPad layout.
            if (slot.Scene != null)
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X, slot.Scene.Model.Position.Y + 38);
        }
    }
}
