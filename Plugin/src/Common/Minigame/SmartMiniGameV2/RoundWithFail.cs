/*
 * Extends Round with a fail counter. The constructor copies the fail limit, the fail display id
 * and its state-name pattern from the config reader's DataWithFails, and subclasses raise
 * m_failCount.
 */
using System;
using ValvoRix.Infrastructure.Helpers;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
	public abstract class RoundWithFail : Round
	{
		protected int m_failCount;
		public int MaxFailCount { get; set; }
		public string FailPattern { get; set; }
		public string FailStatePattern { get; set; }

		protected RoundWithFail(SlotsGame game, string path, XmlNode config) : base(game, path, config, 1, ConfigReaderType.RoundWithFail)
		{
			MaxFailCount = m_configReader.DataWithFails.MaxFailCount;
			FailPattern = m_configReader.DataWithFails.FailPattern;
			FailStatePattern = m_configReader.DataWithFails.FailStatePattern;
		}

		/// <summary>
		/// Unhooks itself before ending the round, so one item's state entry ends it only once.
		/// </summary>
		protected void OnLastSelectionCompleted(object sender, EventArgs eventArgs)
		{
			(sender as RoundItem).OnStateEntered -= OnLastSelectionCompleted;
			OnFinishAnimationCompleted();
		}
	}
}
