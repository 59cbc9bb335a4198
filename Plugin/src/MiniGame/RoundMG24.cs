/*
 * Customizes a lobby round's intro and music, and loads its executor config from a fixed path. The
 * intro popup appears only for round 1 when there is no saved level data. A replay variant of the
 * popup is used when the response already carries an amount. Closing the popup swaps the start
 * song for bg_music1.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure.Sound;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Plugin;
using SMEditor.App.AutoGenerate;

namespace Plugin.MiniGame
{
	public class RoundMG24 : LobbyRound
	{
		private bool m_noFirstTimeShowIntoPopup;

		public RoundMG24(SlotsGame game, string path, XmlNode config, int roundId = 1)
			: base(game, path, config, roundId)
		{
		}

		protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
		{
			if (IsDestroyed) return;

			if (RoundId == 1 && response.savedDataByLevels == null)
			{
				// A nonzero amount marks a repeat play; the popup is switched to its
				// showAlpha_replay look after the base shows it.
				if (response.amount != 0)
				{
					m_noFirstTimeShowIntoPopup = true;
				}

				base.ShowIntroScene(startParams, response);

				if (m_noFirstTimeShowIntoPopup)
				{
					PopupRound.StartScene.StateMachine.PostEvent(new ParamEvent<FastString>("showAlpha_replay"));
				}
				SoundManager.Play("start_bonus_song", true, false);
			}
		}

		protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
		{
			if (SoundManager != null)
			{
				SoundManager.Stop("start_bonus_song");
				// Concatenation gives bg_music1.
				SoundManager.Play("bg_music" + 1, true, false);
			}
		}

		protected override void InitExecutor()
		{
			if (m_isNeedInitExecuter)
			{
				var stream = m_contentManager.OpenStream("bonus/round1/configStates.xml");
				// Without the stream, m_executorStates is left as it was.
				if (stream != null)
				{
					m_executorStates = new StateMachineExecute(stream);
				}
			}
		}
	}
}
