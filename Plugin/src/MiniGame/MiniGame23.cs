/*
 * Runs mini-game 23 as a single round. After the base setup, Create builds one RoundMG23 from the
 * scene under m_bonusPath and wires its pick and finish events back to this plugin. It then adds
 * the round's scene to the main scene. A restored session replays its earlier picks from the
 * response; a new one only gets its safe values. The round counter is set to 1 at creation and
 * again before the base finish handling runs.
 */
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Plugin.Common.Minigame.SmartMiniGameV2;
using static Plugin.Common.Minigame.SmartMiniGameV2.SmartMiniGamePluginV2;
using Slots.Common;
using Slots.Common.Plugin;

namespace Plugin.MiniGame
{
	public class MiniGame23 : SmartMiniGamePluginV2
	{
		public MiniGame23(GameService gameService, StartParams startParams)
			: base(1, 23, gameService, startParams)
		{
        }

		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);
			CreateRound();
        }

		private void CreateRound()
		{
			// Stays null when no config file is loaded, and the round is then built without a
			// config node.
			XmlNode roundConfig = null;
			if (m_configFile != null)
			{
				roundConfig = m_configFile.Root.Element("round");
			}

			m_currRound = 1;

			var round = new RoundMG23(m_game, GetRoundPath() + "scene.object", roundConfig, 1)
			{
				ShareResult = _socialService.IsSharingEnabled(),
				IsSharingActive = _socialService.IsSharingActive
			};

			// Restore uses the robber object that the round looks up in its Create, so Create has
			// to run first.
			round.Create(m_roundContentManager, m_response, m_soundManager, m_startParams);
			round.RoundItemSelected += RoundItemSelected;
			round.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;

			m_mainScene.AddChild(round.Scene);

			if (m_isMinigameRestored)
			{
				round.Restore(m_response);
			}
			else
			{
				round.SetValues(m_response.values);
			}

			m_currentRound = round;
		}

		protected override string GetRoundPath()
		{
			return m_bonusPath + "/round/";
		}

		protected override void CurrentRoundOnFinishAnimationCompleted(object sender, System.EventArgs e)
		{
			m_currRound = 1;
			base.CurrentRoundOnFinishAnimationCompleted(sender, e);
		}
	}
}
