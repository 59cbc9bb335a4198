/*
 * Runs a bonus mini-game that opens on a lobby scene and then hands play to a SubGame. The switch
 * happens on the first server response, or right at Start when the start message already carries
 * icons or values. m_isInLobby decides both the content path and where each response goes.
 * GoToSubGame flips that flag and routes the sub-game's selection and control events back into the
 * base plugin. It also puts the sub-game's scene on the root and removes the lobby main scene.
 * After that, responses go to SubGame.ShowResult, and on the finishing one a Finish is queued for
 * when the sub-game's animation ends.
 */
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Plugin.BonusGame8;

namespace Plugin.MiniGame
{
    public class MiniGame8 : SmartMiniGamePlugin
    {
        /// <summary>
        /// True until GoToSubGame runs; it decides GetRoundPath and whether ProcessResponse builds
        /// the sub-game or forwards to it.
        /// </summary>
        private bool m_isInLobby;

        /// <summary>
        /// Null while in the lobby; set by GoToSubGame and then used for every response, rollback
        /// and Destroy.
        /// </summary>
        private SubGame m_subGame;
		
		private VideoSceneObject m_lobbyVideo;

		/// <summary>
		/// Starts in the lobby at round 0.
		/// </summary>
		public MiniGame8(GameService gameService, StartParams startParams)
			: base(1, 8, gameService, startParams)
        {
            m_isInLobby = true;
            m_currRound = 0;
        }
        
        /// <summary>
        /// Once out of the lobby, the path comes from the sub-game, so this relies on m_subGame
        /// having been set by GoToSubGame.
        /// </summary>
        protected override string GetRoundPath()
        {
            if(m_isInLobby) 
                return m_bonusPath + @"/lobby/";
            return m_subGame.GetContentPath();
        }
        
        /// <summary>
        /// Every round finishes with the same lose content path, whatever the round or win flag.
        /// </summary>
        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return "bonus/lose/";
        }
        
        /// <summary>
        /// Three selections per round, found in the scene by ids built from GetSelectionsPattern,
        /// e.g. "1.button" for index 1.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return 3;
        }

        protected override string GetSelectionsPattern(int forRound)
        {
            return "{0}.button";
        }

        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
        }

        protected override SceneObject CenterScene(SceneObject scene)
        {
            return base.CenterScene(scene);
        }

        /// <summary>
        /// A start message with neither icons nor values is treated as a restore and runs the lobby
        /// path of base.Start. A message carrying either goes straight into the sub-game, skipping
        /// the lobby.
        /// </summary>
        public override void Start()
        {
            if (m_lobbyVideo != null) {
                m_lobbyVideo.VideoPlayer.Start(0);
                m_lobbyVideo = null;
            }

            if (m_bonusStartGameMessage != null) {
                var response = m_bonusStartGameMessage;
                bool restore = response.icons == null && response.values == null;

                if (restore) {
                    base.Start();
                } else {
                    GoToSubGame(this.m_game, this.m_roundContentManager, this.m_bonusStartGameMessage, this.m_startParams);
                }
            } else {
                base.Start();
            }
        }

        protected override SceneObject BuildMainScene()
        {
            return base.BuildMainScene();
        }
        
        protected override SceneObject BuildFinishScene(bool isWinning)
        {
            return base.BuildFinishScene(isWinning);
        }

        protected override void UpdateTotalWinText()
        {

        }

        /// <summary>
        /// Background music is stopped only after the base class has handled the selection.
        /// </summary>
        protected override void OnItemSelected(int selection)
        {
            MiniGamePlugin.Log.Debug(string.Format("OnItemSelected: selection={0}{1}", selection, m_cheatOnNextSelection ? " (cheating)" : ""));
            base.OnItemSelected(selection);
            m_soundManager.Stop("bg_music");
        }

        /// <summary>
        /// In the lobby nothing is rolled back here; only an existing sub-game undoes its changes.
        /// </summary>
        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (!m_isInLobby && m_subGame != null)
            {
                m_subGame.RollbackSelectionChanges(userSelection, localSelection);
            }
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            if(m_isInLobby)
            {
                // The restored flag is cleared before the sub-game is built from this response, so
                // it is created as a fresh run.
                m_startParams.IsRestored = false;
                GoToSubGame(this.m_game, this.m_roundContentManager, response, this.m_startParams);
                return;
            }
            
            // The finish is hooked to the sub-game's animation end before ShowResult starts that
            // animation, so the finish comes after the reveal, with a 3000 delay.
            if(m_isMinigameFinished) {
                m_subGame.AnimationFinished += () => Finish(new FinishResult(response.totalWin, response.totalbet, true, true), 3000);
            }

            m_subGame.ShowResult(response, m_isMinigameFinished);
        }

        /// <summary>
        /// The sub-game's events are wired before Create and Start, and every finished animation
        /// re-enables controls. Its scene is centered and added to the root before the lobby scene
        /// is removed. Controls are disabled and the lobby selection controls cleared, so later
        /// picks reach OnItemSelected only through the sub-game's ItemSelected event.
        /// </summary>
        private void GoToSubGame(SlotsGame game, IContentManager roundContentManager, BonusLevelResponse bonusStartGameMessage, StartParams startParams)
        {
            m_isInLobby = false;
            var subGame = new SubGame();
            m_subGame = subGame;
            subGame.ItemSelected += OnItemSelected;
            subGame.AnimationFinished += () => EnableControls(true);
            subGame.ControlsEnabled += EnableControls;
            subGame.Create(game, roundContentManager, bonusStartGameMessage, startParams);
            Utils.CenterScene(subGame.Scene, m_game);
            Utils.FixSlotCoordinateSystemPosition(subGame.Scene);
            m_rootScene.AddChild(subGame.Scene);
            if (m_mainScene != null) {
                RemoveFromMainScene(m_mainScene, true);
            }
            EnableControls(false);
            m_selectionControls.Clear();
            subGame.Start(m_soundManager);
        }

        /// <summary>
        /// The sub-game is destroyed after the base, and only if one was created.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            if (m_subGame != null) {
                m_subGame.Destroy();
            }
        }
    }
}
