/*
 * Builds an action that, when it runs, stops every anticipation animation on every reel configured
 * for it. Entries are parallel by index i: AnticipationIcons[i], AnticipationReels[i] and
 * activator i all describe one anticipation kind. So the activator list and AnticipationReels must
 * have at least as many entries as AnticipationIcons.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Actions.Anticipators
{
	public class StopAnticipationAction : BaseAction
	{
		private readonly ReelEngine _engine;
		private readonly IList<IReelAnimationActivator> _anticipatorActivator;
		private readonly IAnticipationConfig _config;

		public StopAnticipationAction(ReelEngine engine, IList<IReelAnimationActivator> anticipatorActivator, IAnticipationConfig config)
		{
			_engine = engine;
			_anticipatorActivator = anticipatorActivator;
			_config = config;
		}

		protected override AbstractIntervalAction Build()
		{
			return new FuncAction(() =>
								  {
									  // With no activator list, the action completes without doing
									  // anything.
									  if (_anticipatorActivator == null)
										  return;

									  for (int j = 0; j < _engine.ReelConfig.ReelCount; j++)
									  {
										  for (int i = 0; i < _config.AnticipationIcons.Length; i++)
										  {
											  // For example, if AnticipationReels[0] holds 2, 3
											  // and 4, activator 0 gets Stop for reels 2, 3 and 4
											  // only.
											  if (Array.IndexOf(_config.AnticipationReels[i], j) != -1)
											  {
												  _anticipatorActivator[i].Stop(j, i, -1, _config.AnticipationIcons[i]);
											  }
										  }
									  }
								  });
		}
	}
}
