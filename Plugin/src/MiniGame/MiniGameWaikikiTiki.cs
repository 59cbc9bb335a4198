/*
 * Runs a one-round bonus minigame. During Create, after base setup, it builds a WaikikiTikiRound
 * from the bonus start message, subscribes to the round's events and adds the round scene to the
 * main scene; Start does nothing. When the round reports that its finish animation has completed,
 * the plugin unsubscribes and calls Finish with the response totals and the round's winning index.
 * Round assets are read from a "round" folder under the bonus path.
 */
using System;

using Evtero;
using Evtero.Content;
using Evtero.Scene;

using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Plugin.Common.Minigame.SmartMiniGameV2;

namespace Plugin.MiniGame
{
    public class MiniGameWaikikiTiki : SmartMiniGamePluginV2
    {
        public MiniGameWaikikiTiki(GameService gameService, StartParams startParams) 
            : base(1, 30, gameService, startParams)
        {
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            CreateRound(m_bonusStartGameMessage);
        }

        public override void Start()
        {
        }
        
        private void CreateRound(BonusLevelResponse response)
        {
            // Falls back to a null config when the config file or its root is missing, so the
            // round is still built, just without a "round" element.
            XmlNode round = m_configFile != null && m_configFile.Root != null ? m_configFile.Root.Element("round") : null;
            // Always 1 here, matching the round's default roundId.
            m_currRound = 1;
            m_currentRound = new WaikikiTikiRound(m_game, GetRoundPath() + "scene.object", round)
                {
                    ShareResult = _socialService.IsSharingEnabled(),
                    IsSharingActive = _socialService.IsSharingActive
                };
            m_currentRound.Create(m_roundContentManager, response, m_soundManager, m_startParams);
            m_currentRound.RoundItemSelected += RoundItemSelected;
            m_currentRound.FinishAnimationCompleted += OnFinishAnimationCompleted;
            // A restored session skips the intro popup. It restarts looping background music and
            // replays the stored picks, but only if the response actually carries icons.
            if (m_isMinigameRestored && response.icons != null)
            {
                m_soundManager.Play("bg_music", true);
                m_currentRound.Restore(response);
            }
            else
            {
                m_currentRound.PopupRound.ShowIntroScene();
            }

            m_mainScene.AddChild(m_currentRound.Scene);
        }

        private void OnFinishAnimationCompleted(object sender, EventArgs e)
        {
            // Unsubscribing first means a repeated event cannot call Finish a second time.
            m_currentRound.FinishAnimationCompleted -= OnFinishAnimationCompleted;
            // The sender must be a WaikikiTikiRound, or the cast throws.
            Finish(new FinishResult(m_response.totalWin, m_response.totalbet, true, true),
                   ((WaikikiTikiRound)sender).WinIndex, 2000d);
        }

        protected override string GetRoundPath()
        {
            // For example, a bonus path of "bonus" gives "bonus/round/", so CreateRound loads
            // "bonus/round/scene.object".
            return m_bonusPath + "/round/";
        }

        public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
        {
            m_loadingScreen = new Loading.LoadingScreen(game, commonContentManager, this.GetPackageName(), true);
        }
    }
}
