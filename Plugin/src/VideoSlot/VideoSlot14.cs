/*
 * Runs a video slot with a restorable three-room mini game, a flashing frame sequence before each
 * run of free spins, and a free-spin results popup with looping character animations. The first
 * FreeSpin state of a run plays the flashing sequence and then the base free-spin state. Later
 * ones go straight to the base state, and the flag resets when one spin remains. Win-line sounds
 * are played per icon except in columns holding icon 2.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Scene.Resource;

namespace Plugin.VideoSlot
{
    public class VideoSlot14 : VideoSlotPlugin
    {
        #region constants
        /// <summary>
        /// Room ids from 0 up to this count minus one are restorable; anything higher is dropped in
        /// HandleRestore.
        /// </summary>
        private const int MINI_GAMES_AVAILABLE = 3;
        #endregion

        #region member variables
        /// <summary>
        /// Room to restore the mini game into. It stays null when the last spin named no room, and
        /// becomes -1 when the room id is out of range.
        /// </summary>
        private int? m_restoreMiniSubGame;

        /// <summary>
        /// Drives the repeating popup animations started by CreateFreeSpinsResultsPopup.
        /// </summary>
        private ActionActivator m_actvtrPopup;
        /// <summary>
        /// Drives the flashing frame sequence; UpdateFreeSpins stops it.
        /// </summary>
        private ActionActivator m_actvtrFreeSpins;
        /// <summary>
        /// True while a run of free spins is in progress. It decides whether the next FreeSpin
        /// state plays the flashing sequence first.
        /// </summary>
        private bool m_freeSpinsRunning;
        #endregion

        public VideoSlot14(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(14, gameService, userSettings, gameSession, false)
        {

        }

        protected override void FixSlotPositionForIpad(Slot slot) { }

        protected override void HandleRestore(StartGameResponse startGameResponse)
        {
            //restore mini game
            m_restoreMiniSubGame = startGameResponse.lastSpinResult.bonusChoosenRoom;
            // A room of 3 or more becomes -1 and the round restore is cleared. A null room fails
            // this test and stays null.
            if (m_restoreMiniSubGame >= MINI_GAMES_AVAILABLE)
            {
                m_restoreMiniSubGame = -1;
                m_restoreMiniGameFromRound = null;
            }
        }

        protected override MiniGame.StartParams GetMiniGameStartParams()
        {
            var parameters = new StartParams14();

            if (m_spinResult != null && m_spinResult.bonusLobbyInfo != null)
            {
                parameters.bonusLobbyInfo = m_spinResult.bonusLobbyInfo.bonusGameInfo;
            }

            parameters.userLevel = _gameSession.CurrentLevel;

            // A -1 from HandleRestore is not null, so it is passed on as restoreSubGameId = -1.
            if (m_restoreMiniSubGame != null)
            {
                parameters.restoreSubGameId = (int)m_restoreMiniSubGame;
            }

            return parameters;
        }

        #region 
        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new Slot14(game, commonContentManager);
        }

        protected override void UpdateFreeSpins()
        {
            base.UpdateFreeSpins();

            //hide fake animation frames
            m_scene.FindById<SceneObject>("framefree1.sprite").Visible = false;
            m_scene.FindById<SceneObject>("framefree2.sprite").Visible = false;

            if (m_actvtrFreeSpins != null)
            {
                m_actvtrFreeSpins.Stop();
            }
        }

        protected override FreeSpinsResultsPopup CreateFreeSpinsResultsPopup()
        {
            // The popup gets two character animation scenes. The actions of every object in them
            // are collected and run together in a parallel action that repeats.
            var popup = new FreeSpinsResultsPopup(m_game, m_contentManager, this.GetPackageName(), GetFreeSpinsWinAmount(), m_spinResult.totalFreeSpins,
                                                  m_container, m_slot.Configuration, _socialService.IsSharingEnabled());

            List<KeyValuePair<FastString, AbstractIntervalAction>> pairs = new List<KeyValuePair<FastString, AbstractIntervalAction>>();
            SceneBuilder builder = new SceneBuilder();

            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            List<SceneResource> resources = new List<SceneResource>(2);
            resources.Add(m_contentManager.Load<SceneResource>("slot/popups/WhiteMan/Scene.object"));
            resources.Add(m_contentManager.Load<SceneResource>("slot/popups/Panther/Scene.object"));

            foreach (SceneResource resource in resources)
            {
                SceneObject animation = builder.BuildScene(m_game, m_contentManager, resource);
                popup.Scene.AddChild(animation);

                foreach (SceneObject obj in animation.FindByType<SceneObject>())
                {
                    foreach (var action in obj.Actions)
                    {
                        pairs.Add(action);
                    }
                }

                // pairs is cleared after each resource, so every scene's actions are added once.
                actions.AddRange(pairs.Select(av_pair => av_pair.Value));
                pairs.Clear();
            }

            var popupActions = new ParallelAction(actions);

            // Kept in a field so the looping popup animations keep running after this method
            // returns.
            m_actvtrPopup = new ActionActivator(m_game, new RepeatAction(popupActions));
            m_actvtrPopup.Start();

            return popup;
        }

        protected override void OnEnterState(VideoSlotPluginState videoSlotPluginState)
        {
            if (videoSlotPluginState == VideoSlotPluginState.FreeSpin)
            {
                // Only the first FreeSpin state of a run plays the flashing sequence, which then
                // calls RunFreeSpins itself.
                if (!m_freeSpinsRunning)
                {
                    m_freeSpinsRunning = true;
                    RunSparingScreen();
                }
                else
                {
                    RunFreeSpins();
                }
            }
            else
            {
                base.OnEnterState(videoSlotPluginState);
            }
        }

        /// <summary>
        /// Calls the base FreeSpin state handling directly, skipping the override above. When only
        /// one free spin remains, the run flag is cleared so the next series flashes again.
        /// </summary>
        private void RunFreeSpins()
        {
            base.OnEnterState(VideoSlotPluginState.FreeSpin);

            if (GetFreeSpinsDescr(m_spinResult).count == 1)
            {
                m_freeSpinsRunning = false;
            }
        }

        /// <summary>
        /// Hides the free-spin machine sprite, then flashes the frames five times. Each cycle shows
        /// frame2 and hides frame1 for 75 units, then turns frame1 back on and waits 75 more, for
        /// 750 in total before free spins run.
        /// </summary>
        private void RunSparingScreen()
        {
            var frame1 = m_slot.Scene.FindById<SceneObject>("framefree1.sprite");
            var frame2 = m_slot.Scene.FindById<SceneObject>("framefree2.sprite");
            var machinefree = m_slot.Scene.FindById<SceneObject>("machinefree.sprite");
            machinefree.SetVisibility(false);

            EmptyAction show = new EmptyAction();
            show.Duration = 75;
            show.Beginning += () =>
                              {
                                  frame1.SetVisibility(false);
                                  frame2.SetVisibility(true);
                              };
            show.Done += () =>
                         {
                             frame1.SetVisibility(true);
                         };

            EmptyAction none = new EmptyAction();
            none.Duration = 75;

            RepeatAction freeSpinRepeatAction = new RepeatAction(new SequenceAction(show, none), 5);
            freeSpinRepeatAction.Done += () =>
                                         {
                                             // The plugin may be torn down before the sequence
                                             // ends. In that case the slot is null and nothing
                                             // more is done.
                                             if (m_slot == null)
                                                 return;

                                             machinefree.SetVisibility(true);
                                             RunFreeSpins();
                                         };

            m_actvtrFreeSpins = new ActionActivator(m_game, freeSpinRepeatAction);
            m_actvtrFreeSpins.Start();
        }

        protected override void OnWinLineAnimationStarted(int[] icons, List<int> resultWinLineIcons, 
            List<List<int>> viewReels, bool isExpandingWild)
        {
            //no sounds for freespins
            if (IsFreeSpinsOnly()) return;

            // For each win position it derives row and column as index / ReelsCount and index %
            // ReelsCount. Positions in a column that holds icon 2 in any row are skipped. The
            // others try a tone named from the icon, so icon 7 gives "_i_07". The loop stops at
            // the first tone that returns a non-null result.
            for (int i = 0; i < resultWinLineIcons.Count; i++)
            {
                bool scatterFound = false;
                int index = resultWinLineIcons[i];
                int column = index % Slot.ReelsCount;
                int row = index / Slot.ReelsCount;

                int icon = viewReels[row][column];
                for (int k = 0; k < viewReels.Count; k++)
                {
                    if (viewReels[k][column] == 2)
                    {
                        scatterFound = true;
                        break;
                    }
                }

                if (!scatterFound)
                {
                    var toneName = string.Format("_i_{0:00}", icon);
                    
                    if (m_soundManager.PlayStreamedSound(toneName) != null)
                    {
                        m_soundManager.PlayStreamedSound(toneName);
                        break;
                    }
                }
            }
        }

        #endregion
    }
}
