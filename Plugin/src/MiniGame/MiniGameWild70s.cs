/*
 * Runs a single-round bonus minigame built on Wild70sRound. Create performs the base setup and
 * then builds the round, wiring selection and finish-animation handlers and adding its scene to
 * the main scene. A start message carrying saved picks restores them; otherwise the round's intro
 * popup is shown. Start is an empty override, and ProcessResponse forwards the selection recorded
 * by the server instead of the local one.
 */
using Evtero;
using Evtero.Content;
using ValvoRix.Infrastructure.Sound;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.Loading;
using Slots.Common.Plugin.Model;

namespace Plugin.MiniGame
{
    public class MiniGameWild70s : SmartMiniGamePluginV2
    {
        #region Initialize

        public MiniGameWild70s(Slots.Common.Plugin.GameService gameService, StartParams startParams)
            : base(1, 35, gameService, startParams)
        {
        }

        public override void Create(Slots.Common.SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            CreateRound(m_bonusStartGameMessage);
        }

        /// <summary>
        /// Empty override, so calling Start runs nothing for this minigame.
        /// </summary>
        public override void Start()
        {
        }

        public override void CreateLoadingScreen(Slots.Common.SlotsGame game,
            IContentManager commonContentManager)
        {
            m_loadingScreen = new LoadingScreen(game, commonContentManager, this.GetPackageName(), true);
        }

        #endregion

        #region Round Creation

        private void CreateRound(BonusLevelResponse response)
        {
            // Reads a single "round" element with no index; null when there is no config file or
            // root.
            var round = (m_configFile != null) && (m_configFile.Root != null)
                ? m_configFile.Root.Element("round") : null;
            m_currRound = 1;

            m_currentRound = new Wild70sRound(
                m_game, GetRoundPath() + "scene.object", round, 1) {
                ShareResult = _socialService.IsSharingEnabled(),
                IsSharingActive = _socialService.IsSharingActive
            };

            m_currentRound.Create(m_roundContentManager, response, m_soundManager, m_startParams);
            m_currentRound.RoundItemSelected += RoundItemSelected;
            m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;

            // Restores only when the "RESTORE_CHOISES" key is present, the list
            // Wild70sRound.CreateRestoreQueue reads picks from.
            if (response.additionalValues != null && response.additionalValues.ContainsKey("RESTORE_CHOISES"))
            {
                m_currentRound.Restore(response);
            }
            else
            {
                m_currentRound.PopupRound.ShowIntroScene();
            }

            m_mainScene.AddChild(m_currentRound.Scene);
        }

        #endregion

        #region Game flow

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // localSelection is ignored; the animation targets response.userSelection, the item
            // the server recorded.
            base.ProcessResponse(response, response.userSelection);
        }

        protected override string GetRoundPath()
        {
            // Round assets are looked up under m_bonusPath followed by "/round/".
            return m_bonusPath + "/round/";
        }

        #endregion
    }
}
