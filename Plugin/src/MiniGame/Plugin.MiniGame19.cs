/*
 * Runs a two-stage pick game: an intro lobby where the player picks a level, then a single level
 * round built from that pick. A fresh game with no zIcons in its response starts in the lobby. A
 * restored game goes straight to GoToRound with the saved selection. The lobby's finish animation
 * triggers GoToRound, which replaces and disposes the lobby, sets the round number from the pick,
 * sets the allowed click count and the fail display, and starts the round's music. Finishing is
 * routed through CurrentRoundOnFinishAnimationCompleted only once the server reports the game
 * finished.
 */
using System;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Plugin.Common.Minigame;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
    public class MiniGame19 : SmartMiniGamePluginV2
    {
        protected override bool NeedCenterStartScreen
        {
            get { return false; }
        }

        public MiniGame19(GameService gameService, StartParams startParams)
            : base(1, 19, gameService, startParams)
        {
        }

        public override void Create(global::Slots.Common.SlotsGame game, Evtero.Content.IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            // A non-restored response that already has zIcons skips the lobby and creates no round
            // here.
            if (!m_isMinigameRestored && this.m_response.zIcons == null)
            {
                XmlNode findNode = null;
                if (m_configFile != null)
                {
                    findNode = m_configFile.Root.Element("intro");
                }
                m_currentRound = new LobbyRound(m_game, "bonus/intro/scene.object", findNode, 1)
                {
                    ShareResult = this._socialService.IsSharingEnabled(),
                    IsSharingActive = this._socialService.IsSharingActive
                };
                m_currentRound.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);
                m_currentRound.RoundItemSelected += RoundItemSelected;

                m_rootScene.AddChild(m_currentRound.Scene);

                m_soundManager.Play("intro_bg_music", false, false);
            }
            else if (m_isMinigameRestored)
            {
                GoToRound(m_bonusStartGameMessage, m_bonusStartGameMessage.userSelection);
            }
        }

        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            // When the server's selection differs from the local one, the locally picked item
            // becomes touchable again and the server's pick is locked instead.
            if (m_currentRound != null && !m_currentRound.IgnoreUserSelection && userSelection != localSelection)
            {
                m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
                m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
            }
        }

        protected override string GetRoundPath()
        {
            return "bonus/intro/";
        }

        protected override void ProcessResponse(global::Slots.Common.Plugin.Model.BonusLevelResponse response, int localSelection)
        {
            // The lobby handler and the finish handler are both subscribed before the animation
            // starts, so they fire for this selection's animation.
            if (m_currentRound is LobbyRound)
            {
                ((LobbyRound)m_currentRound).FinishAnimationCompleted += FinishLobbyRound;
            }
            if (m_isMinigameFinished)
            {
                m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            }
            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }

        private void FinishLobbyRound(object sender, System.EventArgs eventArgs)
        {
            ((LobbyRound)m_currentRound).FinishAnimationCompleted -= FinishLobbyRound;

            GoToRound(m_response, m_response.userSelection);
        }

        protected override void PlayFinishSound(FinishResult result)
        {
            m_soundManager.Stop(string.Format("round{0}_bg_music", m_currRound));
            m_soundManager.Play("finalPopup", false, false);
        }

        protected override void GoToRound(global::Slots.Common.Plugin.Model.BonusLevelResponse response, int localSelection)
        {
            XmlNode findNode = null;
            // The round number is the pick plus one; picking index 2 gives round 3, the state
            // event "lvl3" and the music track "round3_bg_music".
            m_currRound = localSelection + 1;
            if (m_configFile != null)
            {
                findNode = m_configFile.Root.Element("round");
            }

            var old = m_currentRound;
            // A restored game takes the click count from bonusRound; otherwise it comes from the
            // icon value at the server's selection.
            var objectReceiveClickCount = m_isMinigameRestored ? response.bonusRound : response.icons[response.userSelection];
            m_currentRound = new ConcreteRoundWithFail(m_game, "bonus/round/scene.object", findNode) { MaxFailCount = objectReceiveClickCount };
            // The round is kept untouchable while it is built and wired, and becomes touchable
            // only near the end of this method.
            m_currentRound.SetRoundTouchable(false);

            if (m_currentRound != null)
            {
                m_currentRound.Create(m_roundContentManager, response, m_soundManager, m_startParams);

                m_currentRound.Scene.FindById<SceneObject>("lovec").StateMachine.PostEvent(new ParamEvent<FastString>("lvl" + (localSelection + 1)));

                if (!m_isMinigameRestored)
                {
                    ((ConcreteRoundWithFail)m_currentRound).FailStatePattern =
                        string.Format(((ConcreteRoundWithFail)m_currentRound).FailStatePattern, response.icons[localSelection], "{0}");

                    m_currentRound.Scene.FindById<SceneObject>(((ConcreteRoundWithFail)m_currentRound).FailPattern)
                        .StateMachine.PostEvent(new ParamEvent<FastString>(string.Format(((ConcreteRoundWithFail)m_currentRound).FailStatePattern, 0)));
                }

                m_currentRound.RoundItemSelected += RoundItemSelected;

                // The previous round, usually the lobby, is detached from the handler and disposed
                // only after the new round has been created.
                if (old != null)
                {
                    RemoveFromMainScene(old.Scene, true);

                    old.RoundItemSelected -= RoundItemSelected;
                    old.Dispose();
                }

                // Controls are disabled and the selection controls cleared, so no stale selection
                // carries into the new round.
                EnableControls(false);

                if (this.m_selectionControls != null)
                {
                    this.m_selectionControls.Clear();
                }

                m_rootScene.AddChild(m_currentRound.Scene);

                m_soundManager.Stop("intro_bg_music");

                m_soundManager.Play(string.Format("round{0}_bg_music", m_currRound), false, false);

                ((ConcreteRoundWithFail)m_currentRound).SetRoundTouchable(true);

                // Restore runs after the round is touchable and in the scene, so the saved state
                // is applied on top of the fresh setup.
                if (m_startParams.IsRestored)
                {
                    m_currentRound.Restore(response);
                }
            }

        }

        protected override void OnItemSelected(int selection)
        {
            base.OnItemSelected(selection);
            // The item sound plays after the base handling of the selection.
            this.m_soundManager.Play("item_selected", false, false);
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return "bonus/win/";
        }
    }
}
