/*
 * Runs a single-round bonus minigame. Create builds one RoundMG28 from the "round" config node and
 * a scene under the bonus path's "/round/" folder, wires its selection and finish events, and adds
 * its scene to the root. On finish, it sets round 1 and marks the round won when the response's
 * jackpot is non-zero before the base handling.
 */
using System;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Content;
using Plugin.Common.Minigame;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.Loading;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using MiniGame.Windows.MiniGame.MiniGame28.Plugin.MiniGame;

namespace Plugin.MiniGame
{
    /// <summary>
    /// Minigame 28
    /// </summary>
    public class MiniGame28 : SmartMiniGamePluginV2
    {
        public MiniGame28(GameService gameService, StartParams startParams) : base(MinigameType.BonusGame, 28, gameService, startParams)
        { }
        
        public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
        {
            m_loadingScreen = new LoadingScreen(game, commonContentManager, "game28", true);
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            CreateRound();
           
        }

        private void CreateRound()
        {
            XmlNode node = null;

            if (m_configFile != null)
            {
                node = m_configFile.Root.Element("round");
            }

            var round = new RoundMG28(m_game, GetRoundPath() + "scene.object", node, 1)
            {
                ShareResult = _socialService.IsSharingEnabled(),
                IsSharingActive = _socialService.IsSharingActive
            };

            round.IsNeedBgMusicNotStart = true;
            round.RoundItemSelected += RoundItemSelected;
            // Handlers are attached before Create, so events raised during creation are not
            // missed.
            round.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            round.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);

            m_rootScene.AddChild(round.Scene);
            m_currentRound = round;
        }

        protected override void CurrentRoundOnFinishAnimationCompleted(object sender, EventArgs e)
        {
            // Example: jackpot 0 gives IsWon false; any other value gives true.
            m_currRound = 1;
            m_currentRound.IsWon = m_response.jackpot != 0;
            base.CurrentRoundOnFinishAnimationCompleted(sender, e);
        }

        protected override string GetRoundPath()
        {
            // For example, a bonus path of "bonus" gives "bonus/round/".
            return m_bonusPath + "/round/";
        }

       
    }
}
