/*
 * Runs a four-scene bonus game: an intro lobby round and then one of three picking rounds, shown
 * on a root scene. Create either builds the lobby from scratch or, on restore, jumps straight to
 * the saved round. A lobby pick triggers ProcessResponse, whose finish handler calls GoToRound,
 * which maps the selection to a round number, builds the matching round class and replaces the
 * previous round. The current round, its round number, the config file and the sound manager are
 * shared state that these methods read and replace in turn.
 */
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.Common.Minigame.MiniGame16;
using Evtero;
using Evtero.Content;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Evtero.Scene;
using System;

namespace Plugin.MiniGame
{
    public class MiniGame16 : SmartMiniGamePluginV2
    {
        public MiniGame16(GameService gameService, StartParams startParams)
            : base(1, 16, gameService, startParams)
        {
        }

        protected override bool NeedCenterStartScreen
        {
            get { return false; }
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // The lobby is built only for a fresh start with no values or zIcons in the response;
            // a restore goes straight to the round recorded in the start message.
            if (!m_isMinigameRestored && m_response.values == null && m_response.zIcons == null)
            {
                CreateRound();
            }
            else if (m_isMinigameRestored)
            {
                GoToRound(m_bonusStartGameMessage, m_bonusStartGameMessage.userSelection);
            }

            // Every round of this game is marked as won.
            m_currentRound.IsWon = true;
        }

        private void CreateRound()
        {
            XmlNode lobbyConfig = m_configFile != null ? m_configFile.Root.Element("intro") : null;
            // The lobby receives the "intro" element of the config, or null when there is no
            // config file, and reads the same social sharing flags as the later rounds.
            m_currentRound = new LobbyRound(m_game, "bonus/intro/scene.object", lobbyConfig, 1)
            {
                ShareResult = _socialService.IsSharingEnabled(),
                IsSharingActive = _socialService.IsSharingActive
            };
            m_currentRound.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);
            m_currentRound.RoundItemSelected += RoundItemSelected;
            // Only the lobby scene is passed through CenterScene; GoToRound adds round scenes to
            // the root as they are.
            var centeredScene = CenterScene(m_currentRound.Scene);
            m_rootScene.AddChild(centeredScene);
        }

        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (m_currentRound != null)
            {
                // When the server's choice differs from the local tap, the locally tapped item
                // becomes pickable again and the server's choice is locked instead.
                if (!m_currentRound.IgnoreUserSelection && userSelection != localSelection)
                {
                    m_currentRound.GetItemByIndex(localSelection).IsTouchable = true;
                    m_currentRound.GetItemByIndex(userSelection).IsTouchable = false;
                }
            }
        }

        protected override string GetRoundPath()
        {
            return "bonus/intro/";
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            if (m_currentRound is LobbyRound)
            {
                // Handlers are attached before StartSelectedAnimation so they are in place when
                // the round raises FinishAnimationCompleted.
                m_currentRound.FinishAnimationCompleted += FinishLobbyRound;
            }

            if (m_isMinigameFinished)
            {
                m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            }

            m_currentRound.StartSelectedAnimation(localSelection, response, m_isMinigameFinished);
        }

        private void FinishLobbyRound(object sender, EventArgs eventArgs)
        {
            // Detaching first keeps the handler from moving to a new round twice; the user
            // selection made in the lobby decides which round follows.
            m_currentRound.FinishAnimationCompleted -= FinishLobbyRound;
            GoToRound(m_response, m_response.userSelection);
        }

        protected override void Finish(FinishResult result, double delay = 2000)
        {
            EnableControls(false);
            if (result != null)
            {
                OnGameFinished(result.totalWin);
                // The game is reported finished with the total win at once, but the finish screen
                // appears only after the delay, 2000 ms by default; a null result closes the
                // plugin instead.
                BuildDelayedAction(() => ShowFinishScreen(result), delay);
            }
            else
            {
                FireCloseRequest(new CloseRequestEventArgs(false));
            }
        }

        protected override SceneObject CenterScene(SceneObject scene)
        {
            Utils.CenterScene(scene, m_game);
            Utils.FixSlotCoordinateSystemPosition(scene);
            return scene;
        }

        protected override void GoToRound(BonusLevelResponse response, int localSelection)
        {
            XmlNode config = null;
            // Round numbers are one-based, so lobby selection 0 leads to round 1 and its "round1"
            // config element.
            m_currRound = localSelection + 1;
            if (m_configFile != null)
            {
                config = m_configFile.Root.Element("round" + m_currRound);
            }

            var prevRound = m_currentRound;
            // On restore the bonusRound value is reused; otherwise the value comes from the icons
            // entry at the response's own userSelection, not at localSelection.
            int bonusRound = m_isMinigameRestored ? response.bonusRound : response.icons[response.userSelection];
            int currentRound = m_currRound;
            // Round number 2 builds Round2, which takes no bonusRound value; 3 builds Round3;
            // every other number, including 1, builds Round1. For example localSelection 1 gives
            // round 2 and scene "bonus/round2/scene.object".
            if (currentRound != 2)
            {
                if (currentRound != 3)
                {
                    m_currentRound = new Round1(m_game, string.Format("bonus/round{0}/scene.object", m_currRound), config, bonusRound)
                    {
                        ShareResult = _socialService.IsSharingEnabled(),
                        IsSharingActive = _socialService.IsSharingActive
                    };
                }
                else
                {
                    m_currentRound = new Round3(m_game, string.Format("bonus/round{0}/scene.object", m_currRound), config, bonusRound)
                    {
                        ShareResult = _socialService.IsSharingEnabled(),
                        IsSharingActive = _socialService.IsSharingActive
                    };
                }
            }
            else
            {
                m_currentRound = new Round2(m_game, string.Format("bonus/round{0}/scene.object", m_currRound), config)
                {
                    ShareResult = _socialService.IsSharingEnabled(),
                    IsSharingActive = _socialService.IsSharingActive
                };
            }

            if (m_currentRound != null)
            {
                // The new round is created and subscribed before the previous one is removed,
                // unsubscribed and disposed, so RoundItemSelected stays attached to exactly the
                // live round.
                m_currentRound.Create(m_roundContentManager, response, m_soundManager, m_startParams);
                m_currentRound.RoundItemSelected += RoundItemSelected;

                if (prevRound != null)
                {
                    RemoveFromMainScene(prevRound.Scene, true);
                    prevRound.RoundItemSelected -= RoundItemSelected;
                    prevRound.Dispose();
                }
                EnableControls(false);
                if (m_selectionControls != null)
                {
                    m_selectionControls.Clear();
                }
                m_rootScene.AddChild(m_currentRound.Scene);

                if (m_soundManager != null)
                {
                    // The background sound name follows the round number, for example "round3_bg".
                    m_soundManager.Play(string.Format("round{0}_bg", m_currRound), false, false);
                }
            }
        }

        protected override void OnItemSelected(int selection)
        {
            base.OnItemSelected(selection);
            m_soundManager.Play("item_selected", false, false);
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            // Every round and outcome uses the same finish screen path.
            return "bonus/win/";
        }
    }
}
