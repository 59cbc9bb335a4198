/*
 * Runs bonus mini-game 40 as a single round of type RoundMG40, with a loading screen taken from
 * the "game40" package. Create calls base.Create first and only then builds the round. CreateRound
 * reads m_configFile, m_roundContentManager, m_response, m_soundManager and m_rootScene, so
 * base.Create has to come first. The round's scene is added under the root scene and becomes
 * m_currentRound, and the plugin listens for its selection and finish events.
 */
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Content;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.Loading;
using Slots.Common;
using Slots.Common.Plugin;
using MiniGame.Windows.MiniGame.MiniGame40.Plugin.MiniGame;

namespace Plugin.MiniGame
{
    /// <summary>
    /// Minigame 40: one round of three gift boxes (RoundMG40).
    /// </summary>
    public class MiniGame40 : SmartMiniGamePluginV2
    {
        public MiniGame40(GameService gameService, StartParams startParams) : base(MinigameType.BonusGame, 40, gameService, startParams)
        { }

        public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
        {
            m_loadingScreen = new LoadingScreen(game, commonContentManager, "game40", true);
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            CreateRound();
        }

        private void CreateRound()
        {
            // When there is no config file the node stays null, and the round is built without its
            // "round" element.
            XmlNode node = null;

            if (m_configFile != null)
            {
                node = m_configFile.Root.Element("round");
            }

            // If m_bonusPath is "bonus", the round loads "bonus/round/scene.object".
            var round = new RoundMG40(m_game, GetRoundPath() + "scene.object", node, 1)
            {
                ShareResult = _socialService.IsSharingEnabled(),
                IsSharingActive = _socialService.IsSharingActive
            };

            // Both handlers are attached before round.Create, so anything the round raises while
            // it is being created also reaches them.
            round.RoundItemSelected += RoundItemSelected;
            round.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
            round.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);

            m_rootScene.AddChild(round.Scene);
            m_currentRound = round;
        }

        protected override string GetRoundPath()
        {
            return m_bonusPath + "/round/";
        }
    }
}
