/*
 * Substitutes random-wild icons onto the reels at the spin result's wild positions. Initialize
 * adds a lazy action parallel to the request-to-stopping transition, which parses the response
 * when it runs, and makes every entity visible again on entering Stopping. Positions whose icon is
 * one of the other wild ids are skipped. The rest are substituted either when a triggered action
 * begins or, without one, when the returned action runs.
 */
namespace Plugin.Common.Slot.Components
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Evtero.Actions;
	using Plugin.Common.Slot.ReelEngineExtentions;
	using ReelsEngine;
	using Slots.Common.Plugin.Model;

	internal class RandomWildComponent : SubstituteWildComponent
	{
		private readonly int _randomWildIndex;
		private readonly IEnumerable<int> _otherWildIds;
		private readonly Func<AbstractIntervalAction> _triggeredAction;

		protected readonly List<Action> _showWildIconsAction = new List<Action>();

		/// <summary>
		/// A null otherWildIds becomes empty, so then every wild position is substituted.
		/// </summary>
		public RandomWildComponent(int randomWildIndex, Func<AbstractIntervalAction> triggeredAction, params int[] otherWildIds)
		{
			_randomWildIndex = randomWildIndex;
			_otherWildIds = otherWildIds ?? new int[] { };
			_triggeredAction = triggeredAction;
		}

		public override void Initialize()
		{
			base.Initialize();
			_reelsGame.GameLogic.Stopping.Entering += ShowAllIcons;
			_reelsGame.GameLogic.AddParallelAction(_reelsGame.GameLogic.MakeRequestToStoppingNextProcess, new LazyAction(ShowRandomWild));
		}

		private void ParseResponse()
		{
			SpinResult spinResult = _responseWrapper.SpinResult;

			// Cleared for each spin so substitutions from the previous spin never run again.
			_showWildIconsAction.Clear();
		    WildIconInfo wildInfo = spinResult.wildIconInfo;
			if (wildInfo != null)
			{
				int reels = spinResult.viewReels[0].Count;
				foreach (int obj in wildInfo.wildIds)
				{
					int reelIndex = obj%reels;
					int lineIndex = obj/reels;
					int iconId = spinResult.viewReels[lineIndex][reelIndex];
					if (!_otherWildIds.Contains(iconId))
					{
						if(_triggeredAction != null)
						{
							Action triggerAction = null;
							triggerAction = () =>
							{
								_triggeredAction().Beginning -= triggerAction;
								_reelsGame.ReelEngine.SubstituteEntity(reelIndex, lineIndex, iconId, _randomWildIndex);
							};
							_triggeredAction().Beginning += triggerAction;
						}
						else
							_showWildIconsAction.Add(() =>
							{
								_reelsGame.ReelEngine.SubstituteEntity(reelIndex, lineIndex, iconId, _randomWildIndex);
							});
					}
				}
			}
		}

		private void ShowAllIcons()
		{
			foreach (var entity in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
			{
				_reelsGame.ReelEngine.SetVisible(entity, true);
			}
		}

		protected virtual AbstractIntervalAction ShowRandomWild()
		{
			ParseResponse();
			return new FuncAction(() =>
			{
				foreach (var action in _showWildIconsAction)
				{
					action();
				}
			});
		}
	}
}
