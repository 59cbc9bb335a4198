/*
 * Sets up minigame 31 as a single BeautifulBanditsRound built from the bonus/round1 scenes. Create
 * runs the base setup and then StartRound. StartRound reads the round1 config node, creates the
 * round, wires its selection and finish events, restores stored picks when the start is a restore,
 * and attaches the round scene to the root.
 */
namespace Plugin.MiniGame
{
	using Evtero.Content;

	using Plugin.Common.Minigame.SmartMiniGameV2;
	using Plugin.Loading;

	using Slots.Common;
	using Slots.Common.Plugin;
	using Slots.Common.Plugin.Model;

	using Evtero;

	public class MiniGame31 : SmartMiniGamePluginV2
	{
		public MiniGame31(GameService gameService, StartParams startParams)
			: base(1, 31, gameService, startParams)
		{
		}

		public override void CreateLoadingScreen(SlotsGame game, IContentManager commonContentManager)
		{
			m_loadingScreen = new LoadingScreen(game, commonContentManager, PluginExtensions.GetPackageName(this), true);
		}

		protected override string GetRoundPath()
		{
			return this.m_bonusPath + "/round1/";
		}

		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);

			this.StartRound(this.m_bonusStartGameMessage);
		}

		private void StartRound(BonusLevelResponse response)
		{
			// Config stays null when the file or its root is missing, and the round is then built
			// with no config node.
			XmlNode config = null;
			if (this.m_configFile != null && this.m_configFile.Root != null)
			{
				config = this.m_configFile.Root.Element("round1");
			}
			this.m_currentRound = new BeautifulBanditsRound(this.m_game, @"bonus/round1/scene.object", config, @"bonus/round1/coinsScene.object")
			{
				ShareResult = _socialService.IsSharingEnabled(),
				IsSharingActive = _socialService.IsSharingActive
			};

			this.m_currentRound.Create(this.m_roundContentManager, response, this.m_soundManager, this.m_startParams);

			this.m_currentRound.RoundItemSelected += this.RoundItemSelected;
			this.m_currentRound.FinishAnimationCompleted += this.CurrentRoundOnFinishAnimationCompleted;

			// Restore runs after Create, which collects the step items and scene objects that
			// Restore relies on, and after the handlers are attached.
			if (this.m_startParams.IsRestored)
			{
				this.m_currentRound.Restore(this.m_bonusStartGameMessage);
			}
			
			this.m_rootScene.AddChild(this.m_currentRound.Scene);
		}

		protected override void CurrentRoundOnFinishAnimationCompleted(object sender, System.EventArgs e)
		{
			// Finish notifications that arrive after disposal, or with no current round, are
			// ignored.
			if (IsDisposed || m_currentRound == null)
			{
				return;
			}

			base.CurrentRoundOnFinishAnimationCompleted(sender, e);
		}
	}
}
