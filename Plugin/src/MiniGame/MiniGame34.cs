/*
 * Runs a two-stage bonus minigame: a lobby round shown on one of six randomly chosen scenes, then
 * a round with fail outcomes whose end closes the minigame. Create builds the round content
 * manager, then starts the lobby round, or goes straight to the fail round when the minigame is
 * being restored. A fire-once handler on the lobby's finish animation swaps in the fail round and
 * disposes the lobby. A second fire-once handler on the fail round's finish animation calls
 * FinishMiniGame. currentResponse starts as the start message, is replaced on every
 * ProcessResponse, and supplies the totals reported at the end.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

using System;

namespace Plugin.MiniGame {
    public class MiniGame34 : SmartMiniGamePluginV2 {
        #region Fields

        /// <summary>
        /// Latest server response; handed to each round's Create and read by FinishMiniGame for
        /// totalWin and totalbet.
        /// </summary>
        private BonusLevelResponse currentResponse;

        #endregion

        #region Initialization

        public MiniGame34(GameService gameService, StartParams startParams)
            : base(1, 34, gameService, startParams) {
        }

        public override void CreateLoadingScreen(Slots.Common.SlotsGame game,
            IContentManager commonContentManager) {
            m_loadingScreen = new Loading.LoadingScreen(game, commonContentManager, this.GetPackageName(), true);
        }

        public override void Create(Slots.Common.SlotsGame game, IContentManager commonContentManager) {
            base.Create(game, commonContentManager);
            
            // Both rounds load their scenes through this manager, so it is built here, before
            // either round is started below.
            m_roundContentManager = this.CreateManagedContentManager(m_game.Platform, m_globalContentManager,
                this.GetPackageName());

            currentResponse = m_bonusStartGameMessage;

            // A restored session skips the lobby and resumes directly in the fail round.
            if (!m_isMinigameRestored) {
                StartLobbyRound();
            } else {
                StartRoundWithFails();
            }
        }

        private void StartLobbyRound() {
            // Index 0 makes GetRoundConfig look up the "round0" config element.
            m_currRound = 0;
            m_currentRound = new MeowzaLobbyRound(
                this.m_game, GetRoundPath() + GetRandomLobbySceneName(), GetRoundConfig(m_currRound), m_currRound);

            m_currentRound.RoundItemSelected += OnLobbyRoundItemSelected;
            // When the lobby's finish animation completes, StartRoundWithFails runs once and the
            // handler is removed.
            Utils.SubscribeFireOnceEvent(h => m_currentRound.FinishAnimationCompleted += h, h => m_currentRound.FinishAnimationCompleted -= h, StartRoundWithFails);
            
            m_currentRound.Create(m_roundContentManager, currentResponse, m_soundManager, m_startParams);
            m_rootScene.AddChild(m_currentRound.Scene);
        }

        private string GetRandomLobbySceneName() {
            // Next(0, 6) returns 0 to 5, so the scene is one of scene_0.object to scene_5.object.
            int sceneNumber = new System.Random().Next(0, 6);
            return String.Format("scene_{0}.object", sceneNumber);
        }

        private void OnLobbyRoundItemSelected(object sender, RoundItemSelectedEventArgs roundItemSelectedEventArgs) {
            // The handler removes itself before forwarding, so only the first lobby pick reaches
            // RoundItemSelected.
            m_currentRound.RoundItemSelected -= OnLobbyRoundItemSelected;

            RoundItemSelected(sender, roundItemSelectedEventArgs);
        }

        private void StartRoundWithFails() {
            // The old round is kept until the new one is built, then removed and disposed;
            // DestroyPreviousRound returns early when there was none.
            Round oldRound = m_currentRound;
            m_currentRound = CreateRoundWithFail();
            DestroyPreviousRound(oldRound);
            m_rootScene.AddChild(m_currentRound.Scene);

            m_soundManager.Play("start_bonus_song", true, false);

            // Saved state is replayed only for a restored session whose start message carries
            // values.
            if (m_isMinigameRestored && m_bonusStartGameMessage.values != null) {
                m_currentRound.Restore(m_bonusStartGameMessage);
            }
        }

        private Round CreateRoundWithFail() {
            // Index 1 selects the "round1" config element.
            m_currRound = 1;
            Round newRound = new MeowzaRoundWithFail(
                m_game, this.GetRoundPath() + "scene.object", GetRoundConfig(m_currRound)) {
                    ShareResult = _socialService.IsSharingEnabled(),
                    IsSharingActive = _socialService.IsSharingActive
                };
            newRound.Create(m_roundContentManager, currentResponse, m_soundManager, m_startParams);
            newRound.RoundItemSelected += RoundItemSelected;

            // The minigame ends once, after this round's finish animation completes.
            Utils.SubscribeFireOnceEvent(h => newRound.FinishAnimationCompleted += h, h => newRound.FinishAnimationCompleted -= h, FinishMiniGame);

            newRound.SetRoundTouchable(true);
            return newRound;
        }

        private void FinishMiniGame() {
            // Guards against a late finish callback arriving with no round or after disposal.
            if (m_currentRound == null || IsDisposed) {
                return;
            }

            m_currentRound.RoundItemSelected -= RoundItemSelected;

            // Totals come from the most recent response, with MeowzaRoundWithFail.WAIN_ANIM_TIME
            // passed as the delay argument.
            Finish(new FinishResult(currentResponse.totalWin, currentResponse.totalbet, true), MeowzaRoundWithFail.WAIN_ANIM_TIME);
        }

        private void StopBgSound() {
            if (m_currentRound == null || m_currentRound.Scene == null) {
                return;
            }

            // Stops the background sound by posting a "stop" event to the state machine of the
            // scene object with id "BGsound".
            var stateMachine = m_currentRound.Scene.FindById<Evtero.Scene.SceneObject>("BGsound").StateMachine;

            if (stateMachine != null) {
                stateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("stop")));
            }
        }

        private void DestroyPreviousRound(IMiniGameRound prevRound) {
            if (prevRound == null) {
                return;
            }
            RemoveFromMainScene(prevRound.Scene, true);
            prevRound.Dispose();
        }

        /// <summary>
        /// Returns null when there is no config file or root; otherwise, for example, index 1 looks
        /// up element "round1".
        /// </summary>
        private XmlNode GetRoundConfig(int roundIndex) {
            XmlNode round = null;
            if (m_configFile != null && m_configFile.Root != null) {
                round = m_configFile.Root.Element("round" + roundIndex);
            }
            return round;
        }

        #endregion

        #region Game flow

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection) {
            // Stored before animating so FinishMiniGame reports the totals of the last response.
            currentResponse = response;
            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }

        #endregion
    }
}
