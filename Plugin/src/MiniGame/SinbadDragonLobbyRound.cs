/*
 * Lobby round with a dragon scene object whose anim state loops until a pick result arrives. A
 * non-final result makes the dragon stop looping and play its son state, whose end raises the
 * round's finish. A final result keeps the dragon looping, and the finish is raised when the
 * executor ends instead. StartRoundAnimation plays the transition into the round, then starts the
 * dragon and enables touch. Restored games with no values skip straight to the round state.
 */
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Minigame.SmartMiniGameV2;
using SMEditor.App.AutoGenerate;
using Slots.Common;
using Slots.Common.Plugin.Model;
using StringFormater = Plugin.Common.StringFormater;

namespace Plugin.MiniGame {
    public class SinbadDragonLobbyRound : LobbyRound {
        /// <summary>
        /// 0 until a result arrives, then 1 when the minigame goes on and -1 when it is finished;
        /// it decides which path raises the finish.
        /// </summary>
        private int m_isWinDragon;
        private SceneObject m_dragon;
        private State m_stateDragon;
        /// <summary>
        /// Tracks whether DragonAnimationDone is subscribed, so Dispose removes it only in that
        /// case.
        /// </summary>
        private bool m_isSubsribeDragon;

        public SinbadDragonLobbyRound(SlotsGame game, string path, XmlNode config,
                int roundId = 1) : base(game, path, config, roundId) { }

        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response) {}

        public override void CreateLobby(IContentManager contentManager, BonusLevelResponse response,
                ISoundManager soundManager, StartParams startParams,
                bool isNeedShowIntroScene = false, bool isNeedInitExecuter = false) {
            base.CreateLobby(contentManager, response, soundManager, startParams, isNeedShowIntroScene,
                isNeedInitExecuter);
            m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
            m_winText.FixTextScale();
            m_dragon = Scene.FindById<SceneObject>("dragon");
            m_stateDragon = m_dragon.StateMachine.FindStateById<State>(new FastString("anim"));

            // A restored game without values jumps straight to the round state and starts the
            // dragon without the transition.
            if (startParams.IsRestored && response.values == null) {
                Scene.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString("roundState")));
                StartDragonAnimation();
            }
        }

        public override void StartSelectedAnimation(int selection,
            BonusLevelResponse response, bool isMinigameFinished = false) {
            if (isMinigameFinished) {
                m_isWinDragon = -1;
            } else {
                m_isWinDragon = 1;
            }
            base.StartSelectedAnimation(selection, response, isMinigameFinished);
            if (SoundManager != null) {
                // An icon of 0 at the selection plays the lose sound for this round id, e.g.
                // item_lose2; any other value plays the win sound.
                if (response.icons[selection] == 0) {
                    SoundManager.Play("item_lose" + RoundId);
                } else {
                    SoundManager.Play("item_win" + RoundId);
                }
            }
        }

        /// <summary>
        /// The son state's enter action ends the round by raising OnFinishAnimationCompleted once.
        /// </summary>
        private void StartDragonSleep() {
            var stateSon = m_dragon.StateMachine.FindStateById<State>(new FastString("son"));
            Utils.SubscribeFireOnceEvent(h => stateSon.EnterAction.Done += h,
                    h => stateSon.EnterAction.Done -= h, OnFinishAnimationCompleted);
            m_dragon.StateMachine.PostEvent(new ParamEvent<FastString>(stateSon.Id));
        }

        public override void StartRoundAnimation() {
            var stateStart = Scene.StateMachine.FindStateById<State>(new FastString("transitionToRound"));
            // After the transitionToRound enter action finishes, the scene moves to roundState,
            // the dragon starts and taps are enabled.
            Utils.SubscribeFireOnceEvent(h => stateStart.EnterAction.Done += h,
                    h => stateStart.EnterAction.Done -= h, () => {
                            Scene.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString("roundState")));
                            StartDragonAnimation();
                            SetRoundTouchable(true);
                        });
            Scene.StateMachine.PostEvent(new ParamEvent<FastString>(stateStart.Id));
        }

        private void StartDragonAnimation() {
            m_stateDragon.EnterAction.Done += DragonAnimationDone;
            m_isSubsribeDragon = true;
            m_dragon.StateMachine.PostEvent(new ParamEvent<FastString>(m_stateDragon.Id));
        }

        private void DragonAnimationDone() {
            // After each anim pass, a non-final result ends the loop and puts the dragon to sleep.
            // Otherwise static and then anim are posted to replay it.
            if (m_isWinDragon == 1) {
                m_stateDragon.EnterAction.Done -= DragonAnimationDone;
                m_isSubsribeDragon = false;
                StartDragonSleep();
            } else {
                m_dragon.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString("static")));
                m_dragon.StateMachine.PostEvent(new ParamEvent<FastString>(m_stateDragon.Id));
            }
        }

        protected override void FinishAnimationExecution(object sender, ExecuteArgs executeArgs) {
            m_executorStates.OnExecuteEnded -= FinishAnimationExecution;
            // Only a final result raises the finish here; a non-final one waits for the dragon's
            // son state.
            if (m_isWinDragon == -1) {
                OnFinishAnimationCompleted();
            }
        }

        public override void Dispose() {
            if (m_isSubsribeDragon) {
                m_stateDragon.EnterAction.Done -= DragonAnimationDone;
            }
            base.Dispose();
        }
    }
}
