/*
 * Runs a chain of pick rounds. After each pick animation, the finish handler does one of three
 * things: it advances to the next numbered round, it restarts at round 1 when the response has
 * four icons, or it switches to the last round (round 0). CreateRound builds each round into one
 * of two placeholders inside a shared placeholders scene. The outgoing round is disposed only when
 * a transition state's enter action reports Done. The first round's executor is copied once and
 * handed to every later round. Background music uses one looping track per round, named "bg_music"
 * plus the round index.
 */
using System;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using Plugin.Common.Minigame.SmartMiniGameV2;
using static Plugin.Common.Minigame.SmartMiniGameV2.SmartMiniGamePluginV2;
using Slots.Common;
using Slots.Common.Plugin;
using SMEditor.App.AutoGenerate;

namespace Plugin.MiniGame
{
    /// <summary>
    /// Chain of pick rounds: numbered rounds 1..5 alternate between two placeholders, and round 0
    /// is the last round.
    /// </summary>
    public class MiniGame24 : SmartMiniGamePluginV2
    {
        /// <summary>
        /// Shared executor, copied from the first round and handed to every later round.
        /// </summary>
        private SMEditor.App.AutoGenerate.StateMachineExecute m_executorStates;
        private SceneObject m_placeholdersScene;
        private SceneObject m_placeholder1;
        private SceneObject m_placeholder2;
        /// <summary>
        /// Set by OnCheatActivated to force an advance even on a zero icon; cleared at the end of
        /// every finish handler, so it covers one pick.
        /// </summary>
        private bool m_isCheatActive;
        /// <summary>
        /// Stays true until the first CreateRound stores the executor copy; after that, rounds
        /// reuse the copy.
        /// </summary>
        private bool m_needInitExecuter = true;
        /// <summary>
        /// Picks the placeholder for the next CreateRound. It starts true, so round 1 goes into
        /// placeholder1.
        /// </summary>
        private bool m_isFirstPlaceholder = true;

        public MiniGame24(GameService gameService, StartParams startParams)
            : base(1, 24, gameService, startParams)
        {
        }

        /// <summary>
        /// 1000 draws new rounds on top; set to -1 briefly so a replacement round sits under the
        /// outgoing one.
        /// </summary>
        private int m_drawOrderScene = 1000;

        /// <summary>
        /// May switch the round's executor to the "GotoLastRound" branch before the pick animation
        /// starts, so the animation matches the outcome.
        /// </summary>
        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            ChangeNameExecuterIfNeeded();
            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }

        /// <summary>
        /// Reads m_response, so the response for the current pick must already be stored.
        /// </summary>
        private void ChangeNameExecuterIfNeeded()
        {
            // A zero icon for the current pick, outside the last round, sends the player to the
            // last round.
            if (m_response.icons[m_response.userSelection] == 0 && m_currRound != 0)
            {
                (m_currentRound as RoundMG24).ChangeNameExecuterState("GotoLastRound");
            }
        }

        protected override void OnCheatActivated()
        {
            base.OnCheatActivated();
            m_isCheatActive = true;
        }

        /// <summary>
        /// Worked example: in round 2, icons[userSelection] = 7 advances to round 3. In round 5, or
        /// on a zero icon, a four-icon response goes back to round 1 and any other response goes to
        /// round 0.
        /// </summary>
        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs eventArgs)
        {
            // Unsubscribe first; each round built later hooks this handler again.
            m_currentRound.FinishAnimationCompleted -= CurrentRoundOnFinishAnimationCompleted;

            if (m_isMinigameFinished)
            {
                Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true, true), 2000);
                return;
            }

            // Local copy, so the closures below dispose the outgoing round after m_currentRound
            // has been replaced.
            var round = m_currentRound;
            round.UpdateTotalWin(m_response);

            // Advance on a winning pick or a cheat, but never past round 5 or out of round 0.
            if (m_currRound != 0 && m_currRound != 5 && (m_response.icons[m_response.userSelection] != 0 || m_isCheatActive))
            {
                // Toggle before CreateRound so the new round goes into the other placeholder.
                m_isFirstPlaceholder = !m_isFirstPlaceholder;
                m_currRound++;
                m_currentRound = CreateRound();

                // After the toggle, a new round in placeholder2 uses state "anim1" and one in
                // placeholder1 uses "anim2". Example: leaving round 1 from placeholder1 flips the
                // flag to false, so round 2 goes into placeholder2 with "anim1".
                var state = m_placeholdersScene.StateMachine.FindStateById<State>("anim" + (m_isFirstPlaceholder ? 2 : 1));

                // The old round is removed and disposed only after the placeholder slide ends, so
                // both stay visible during it.
                Utils.SubscribeFireOnceEvent(action => { state.EnterAction.Done += action; },
                                             action => { state.EnterAction.Done -= action; },
                                             () =>
                                             {
                                                 RemoveFromMainScene(round.Scene, true);
                                                 round.RoundItemSelected -= RoundItemSelected;
                                                 round.Dispose();
                                                 round = null;
                                                 // m_currRound is already incremented here, so moving
                                                 // from 2 to 3 stops bg_music2 and loops bg_music3.
                                                 m_soundManager.Stop("bg_music" + (m_currRound - 1));
                                                 m_soundManager.Play("bg_music" + m_currRound, true, false);
                                             });

                // Entering this state eventually raises the Done subscribed above, which removes
                // the old round.
                m_placeholdersScene.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
            }
            else if (m_response.icons.Count == 4)
            {
                // A four-icon response restarts the chain at round 1. The outgoing round's own
                // "anim2" state removes it.
                m_currRound = 1;
                var state = round.Scene.StateMachine.FindStateById<State>("anim2");
                Utils.SubscribeFireOnceEvent(
                    action => { state.EnterAction.Done += action; },
                    action => { state.EnterAction.Done -= action; },
                    () =>
                    {
                        m_soundManager.Stop("bg_music" + 0);
                        RemoveFromMainScene(round.Scene, true);
                        round.RoundItemSelected -= RoundItemSelected;
                        round.Dispose();
                        round = null;
                    });

                // DrawOrder -1 places the new round below the outgoing one. Resetting to 1000
                // right after keeps later rounds on top.
                m_drawOrderScene = -1;
                m_currentRound = CreateRound();
                m_drawOrderScene = 1000;
                // Animates the outgoing round away, revealing the new round behind it.
                round.Scene.StateMachine.PostEvent(new ParamEvent<FastString>(state.Id));
            }
            else
            {
                // Saved so the closure can stop the music of the round being left, since
                // m_currRound becomes 0 first.
                var prevCurrentIndex = m_currRound;
                m_currRound = 0;
                m_currentRound = CreateRound();

                // Here the Done subscription sits on the new last round's "anim1" state, not on
                // the placeholders scene.
                var state = m_currentRound.Scene.StateMachine.FindStateById<State>("anim1");
                Utils.SubscribeFireOnceEvent(action => { state.EnterAction.Done += action; },
                                             action => { state.EnterAction.Done -= action; },
                                             () =>
                                             {
                                                 RemoveFromMainScene(round.Scene, true);
                                                 round.RoundItemSelected -= RoundItemSelected;
                                                 round.Dispose();
                                                 m_soundManager.Play("bg_music" + 0, true, false);
                                                 m_soundManager.Stop("bg_music" + prevCurrentIndex);
                                             });
            }

            // Clearing happens on all three branches, so a cheat never carries over to the next
            // pick.
            m_isCheatActive = false;
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            // Cleared so rounds built here skip the base restore path; restore is done below.
            m_startParams.IsRestored = false;

            // The placeholders scene goes under the root scene; every round scene is later added
            // to one of its two placeholders.
            var res = m_roundContentManager.Load<SceneResource>(m_bonusPath + "/placeholdersScene/scene.object");
            var builder = new SceneBuilder(game, m_roundContentManager);
            m_placeholdersScene = builder.BuildSceneObject<SceneObject>("root", res);
            m_rootScene.AddChild(m_placeholdersScene);

            m_placeholder1 = m_placeholdersScene.FindById<SceneObject>("placeholder1");
            m_placeholder2 = m_placeholdersScene.FindById<SceneObject>("placeholder2");

            // Rebuild the previous round and replay its last pick, which then advances as in live
            // play.
            if (m_isMinigameRestored && m_currRound != 1)
            {
                // Steps back one round, so replaying the stored pick runs the normal finish
                // handler from that round. Touch stays off while the replay runs.
                m_currRound--;
                m_currentRound = CreateRound();
                m_currentRound.SetRoundTouchable(false);
                ChangeNameExecuterIfNeeded();
                m_currentRound.StartSelectedAnimation(m_response.userSelection, m_response, false);
                m_soundManager.Play("bg_music" + m_currRound, true, false);
            }
            else
            {
                m_currentRound = CreateRound();
            }
        }

        /// <summary>
        /// Order matters: "LastRound" is set before CreateLobby, and the executor copy or hand-over
        /// happens after CreateLobby has built it.
        /// </summary>
        private Common.Minigame.SmartMiniGameV2.Round CreateRound()
        {
            XmlNode roundConfig = null;
            if (m_configFile != null)
            {
                roundConfig = m_configFile.Root.Element("round");
            }

            var config = new RoundMG24(m_game, GetRoundPath() + "scene.object", roundConfig, m_currRound);
            // Music is left to the plugin, which plays one bg_music track per round index.
            config.IsNeedBgMusicNotStart = true;
            if (m_currRound == 0)
            {
                config.ChangeNameExecuterState("LastRound");
            }
            // Only the first round loads the executor config from file.
            config.CreateLobby(m_roundContentManager, m_response, m_soundManager, m_startParams, true, m_needInitExecuter);
            config.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            // Registered as "ActionItemRun". When the executor reaches it, this action plays the
            // win or lose sound for the current pick.
            AbstractAction outAction = new EmptyAction();
            outAction.Beginning += () =>
                                   {
                                       if (m_soundManager != null)
                                       {
                                           // Selections above 4 play no item sound.
                                           if (m_response.userSelection > 4)
                                           {
                                               return;
                                           }

                                           // The last round has its own pair of win and lose
                                           // sounds.
                                           if (m_currRound == 0)
                                           {
                                               m_soundManager.Play(m_response.icons[m_response.userSelection] != 0 ? "itemWinLastRound" : "itemLoseLastRound", false, false);
                                               return;
                                           }

                                           m_soundManager.Play(m_response.icons[m_response.userSelection] != 0 ? "item_win" : "item_lose", false, false);
                                       }
                                   };

            config.AddActionIntoExecuter("ActionItemRun", outAction);

            if (!m_needInitExecuter)
            {
                // Later rounds run on the stored copy instead of their own executor.
                config.SetStateMachineExecute(m_executorStates);
            }
            else
            {
                // Copy taken right after the first round's executor is built, before other rounds
                // can change it.
                m_executorStates = config.GetStateMachineExecute().Copy(true);
                m_needInitExecuter = false;
            }

            config.RoundItemSelected += RoundItemSelected;

            if (m_isFirstPlaceholder)
            {
                m_placeholder1.AddChild(config.Scene);
            }
            else
            {
                m_placeholder2.AddChild(config.Scene);
            }

            // Normally 1000. The restart branch sets it to -1 around its CreateRound call.
            config.Scene.DrawOrder = m_drawOrderScene;

            return config;
        }
    }
}
