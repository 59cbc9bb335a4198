/*
 * Runs a three-round bonus game: round 0 is a SinbadShipsLobbyRound, round 1 a
 * RoundWithNDynamicChoise and round 2 a SinbadDragonLobbyRound, each built from its own scene file
 * and roundN config element. Create starts at round 0, or rebuilds a saved round and replays its
 * pending selection. Picks go through RoundItemSelected to the base class, and ProcessResponse
 * starts the round's result animation. When a round's finish animation completes, the game either
 * finishes with the total win and bet or calls GoToNextRound. GoToNextRound plays the old scene's
 * transition, builds the next round at once and disposes the old one afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.Loading;
using SMEditor.App.AutoGenerate;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using StringFormater = Plugin.Common.StringFormater;

namespace Plugin.MiniGame {
    public class MiniGame26 : SmartMiniGamePluginV2 {
        /// <summary>
        /// State machine executor shared by the lobby rounds. The first lobby round built
        /// initialises its own, a copy of it is kept here, and every later lobby round is handed
        /// this copy instead of initialising one.
        /// </summary>
        private StateMachineExecute m_executorStates;
        /// <summary>
        /// Starts at 0 and drops by one for every round built, so successive round scenes get draw
        /// orders 0, -1, -2 and so on.
        /// </summary>
        private int m_drawOrderScene;

        public MiniGame26(GameService gameService, StartParams startParams) : base(1, 26, gameService, startParams) { }

        public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager) {
            m_loadingScreen = new LoadingScreen(game, commonContentManager, "game26", true);
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager) {
            m_currRound = 0;
            base.Create(game, commonContentManager);
            // Restored path: LAST_ROUND is one above the round index, so LAST_ROUND 3 rebuilds
            // round 2.
            if (m_isMinigameRestored) {
                var lastRound = m_response.GetAdditionalValue<int>("LAST_ROUND");
                m_currRound = lastRound - 1;
                CreateRound();
                // Lobby rounds (0 and 2) replay the selection already made through the executor
                // state named for the round. Round 1 replays its stored values through Restore
                // instead.
                if (m_currRound != 1) { //round with shipt has executers.
                    ChangeNameExecuterState();
                    int selectedItem;
                    if (m_currRound == 0) {
                        selectedItem = m_response.GetAdditionalValue<int>("ITEM_COLOR");
                        // Round 0 reads the chosen item from ITEM_COLOR and replaces the response
                        // icons with the MULTIPLIERS list before the animation reads them. Round 2
                        // reads the chosen item from NUMBER_OF_ROOM.
                        m_response.icons = m_response.GetAdditionalValueList<int>("MULTIPLIERS");
                    } else {
                        selectedItem = m_response.GetAdditionalValue<int>("NUMBER_OF_ROOM");
                    }
                    m_currentRound.StartSelectedAnimation(selectedItem, m_response);
                } else {
                    m_currentRound.Restore(m_response);
                }
            } else {
                m_currRound = 0;
                CreateRound();
            }
            // The background track is chosen by round index, e.g. bg_music1 for round 1;
            // GoToNextRound swaps it on each advance.
            m_soundManager.Play(string.Concat("bg_music", m_currRound), true);
        }

        private void CreateRound() {
            if (IsDisposed) {
                return;
            }
            XmlNode config = null;
            // Wraps round index 3 back to 0, so after round 2 the sequence starts again at round
            // 0.
            if (m_currRound > 2) {
                m_currRound = 0;
            }
            if (m_configFile != null)
                config = m_configFile.Root.Element("round" + m_currRound);
            var path = string.Format("bonus/round/{0}_Scene.object", m_currRound);

            if (m_currRound != 1) {
                LobbyRound round;
                if (m_currRound == 0) {
                    round = new SinbadShipsLobbyRound(m_game, path, config, m_currRound);
                } else {
                    round = new SinbadDragonLobbyRound(m_game, path, config, m_currRound);
                }

                // The intro is shown only for a fresh game with a zero amount.
                var isIntroNeed = m_response.amount == 0 && !m_isMinigameRestored;

                // Only the first lobby round created initialises the executor. Its copy is stored
                // and reused by later lobby rounds.
                if (m_executorStates == null) {
                    round.CreateLobby(m_roundContentManager, m_response, m_soundManager, m_startParams, isIntroNeed, true);
                    m_executorStates = round.GetStateMachineExecute().Copy(true);
                } else {
                    round.CreateLobby(m_roundContentManager, m_response, m_soundManager, m_startParams, isIntroNeed);
                    round.SetStateMachineExecute(m_executorStates);
                }
                m_currentRound = round;
            } else {
                RoundWithNDynamicChoise choise;
                // The choice round shows 6 dynamic items built from the cloud button and result
                // scenes, with sharing flags taken from the social service.
                m_currentRound = choise = new RoundWithNDynamicChoise(m_game, path, "bonus/cloud/cloudScene.object", "bonus/cloud/kamScene.object", config, 0, 6, m_currRound)
                    {
                        ShareResult = _socialService.IsSharingEnabled(),
                        IsSharingActive = _socialService.IsSharingActive
                        
                    };
                m_currentRound.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);
            }

            m_currentRound.RoundItemSelected += RoundItemSelected;
            // Every new round starts untouchable. It is enabled later, e.g. in GoToNextRound once
            // the previous round's transition ends.
            m_currentRound.SetRoundTouchable(false);
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            m_currentRound.Scene.DrawOrder = m_drawOrderScene--;

            m_rootScene.AddChild(m_currentRound.Scene);
        }

        protected override void RoundItemSelected(object sender, RoundItemSelectedEventArgs e) {
            // The choice round reports its own running SelectedIndex rather than the event
            // arguments; lobby rounds use the base handling.
            var round = m_currentRound as RoundWithNDynamicChoise;
            if (round != null) {
                OnItemSelected(round.SelectedIndex);
            } else {
                base.RoundItemSelected(sender, e);
            }
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection) {
            // Swaps amount and levelAmount, e.g. amount 500 and levelAmount 50 become 50 and 500,
            // before the round reads both fields in StartSelectedAnimation.
            var tmpAmount = m_response.amount;
            m_response.amount = m_response.levelAmount;
            m_response.levelAmount = tmpAmount;
            ChangeNameExecuterState();
            m_currentRound.StartSelectedAnimation(localSelection, m_response, m_isMinigameFinished);
        }

        private void ChangeNameExecuterState() {
            var lobbyRound = m_currentRound as LobbyRound;
            if (lobbyRound != null) {
                // Names the executor state by round, e.g. Round2Selected. Rounds that are not
                // lobby rounds are left alone.
                lobbyRound.ChangeNameExecuterState("Round" + m_currRound + "Selected");
            }
        }

        private void GoToNextRound() {
            m_currRound++;

            // The old round is kept only until its transitionState enter action finishes. The next
            // round is created straight after the transition event is posted, so both scenes exist
            // during the transition.
            var prevRound = m_currentRound;
            if (prevRound != null) {
                var stateTransition = prevRound.Scene.StateMachine.FindStateById<State>(new FastString("transitionState"));
                // Cleanup runs once, after the transition, and is skipped if the game was disposed
                // in the meantime.
                Utils.SubscribeFireOnceEvent(h => stateTransition.EnterAction.Done += h,
                    h => stateTransition.EnterAction.Done -= h, () => {
                        if (IsDisposed) {
                            return;
                        }
                        prevRound.RoundItemSelected -= RoundItemSelected;
                        prevRound.Scene.Visible = false;
                        RemoveFromMainScene(prevRound.Scene, true);
                        prevRound.Dispose();
                        prevRound = null;
                        //смена звуков
                        if (m_soundManager != null) {
                            int prevRoundId;
                            // When the current index is 0 the previous round was 2, since
                            // CreateRound wraps 3 to 0; otherwise the previous round is one lower.
                            if (m_currRound == 0) {
                                prevRoundId = 2;
                            } else {
                                prevRoundId = m_currRound - 1;
                            }
                            m_soundManager.Play("bg_music" + m_currRound, true);
                            m_soundManager.Stop("bg_music" + prevRoundId);
                        }
                        // Lobby rounds start their own entry animation, while the choice round is
                        // simply made touchable.
                        var lobbyRound = m_currentRound as LobbyRound;
                        if (lobbyRound != null) {
                            lobbyRound.StartRoundAnimation();
                        } else {
                            m_currentRound.SetRoundTouchable(true);
                        }
                    });
                // Posting the transition state's id starts it; the handler was subscribed first so
                // that its completion is caught.
                prevRound.Scene.StateMachine.PostEvent(new ParamEvent<FastString>(stateTransition.Id));
            }
            CreateRound();
        }

        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs e) {
            if (IsDisposed) {
                return;
            }
            // Unsubscribed at once, so each round triggers at most one finish or advance.
            m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;
            if (m_isMinigameFinished) {
                Finish(new FinishResult(m_response.totalWin, m_response.totalbet), 2000);
            } else {
                GoToNextRound();
            }
        }
    }
}
