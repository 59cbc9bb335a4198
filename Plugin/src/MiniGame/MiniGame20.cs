/*
 * A mini-game plugin with a single round. Create runs base setup, then builds round 1 from the
 * optional config's "round1" element, wires its selection and finish events and adds its scene to
 * the root. When the finish animation ends, the round counts as won only if the response holds
 * exactly 25 icons. Start picks a looping sound from the response state.
 */
using System;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Content;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common.Plugin;
using Slots.Common;

namespace Plugin.MiniGame
{
	public class MiniGame20 : SmartMiniGamePluginV2
	{
		public MiniGame20(GameService gameService, StartParams startParams)
			: base(1, 20, gameService, startParams)
		{
		
		}

		public override void Create(SlotsGame game, IContentManager commonContentManager)
		{
			base.Create(game, commonContentManager);
			CreateRound();
		}

		private void CreateRound()
		{
			m_currRound = 1;
			// With no config file the round gets a null node.
			var roundNode = m_configFile == null ? null : m_configFile.Root.Element ("round" + m_currRound);
			m_currentRound = new RoundMG20(m_game, GetRoundPath() + "scene.object", roundNode) {ShareResult = _socialService.IsSharingEnabled(), IsSharingActive = _socialService.IsSharingActive};
			m_currentRound.Create (m_roundContentManager, m_response, m_soundManager, m_startParams);
			m_currentRound.RoundItemSelected += RoundItemSelected;
			m_currentRound.FinishAnimationCompleted += CurrentRoundOnFinishAnimationCompleted;
			m_rootScene.AddChild (m_currentRound.Scene);
		}

		protected override void CurrentRoundOnFinishAnimationCompleted (object sender, EventArgs eventArgs)
		{
			// IsWon is set before the base handler runs: null or 24 icons gives false, exactly 25
			// gives true.
			m_currentRound.IsWon = m_response.icons != null && m_response.icons.Count == 25;
			base.CurrentRoundOnFinishAnimationCompleted (sender, eventArgs);
		}

		protected override string GetFinishPath(int forRound, bool isWinning)
		{
			// Both arguments are ignored, so wins and losses share the win folder.
			return m_bonusPath + "/win/";
		}

		public override void Start()
		{
			// The flag takes precedence, so bg2 plays even when userChoices is null. Otherwise a
			// null userChoices plays welcome and anything else plays bg1.
			var isChoiseChanged = m_response.GetAdditionalValue<bool>("USER_CHOISE_IN_NEW_LEWEL", false);
			if(isChoiseChanged)
			{
				m_soundManager.Play("bg2", true, false);
				return;
			}
			if (m_response.userChoices == null) 
			{
				m_soundManager.Play ("welcome", true, false);
				return;
			}
			m_soundManager.Play("bg1", true, false);
		}
	}
}
