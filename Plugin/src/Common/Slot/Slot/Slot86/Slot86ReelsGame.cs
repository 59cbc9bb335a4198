/*
 * Runs this slot's game flow on the progressive bonus base and adds an event aggregator that posts
 * a message when free spins start. Each transition animation is a LazyAction whose lambda reads
 * currentResponse and previousResponse when it runs, not when CreateFreeSpinAnimation does.
 */
using ReelsEngine;
using Slots.Common.Plugin.Model;
using ReelsEngine.BaseGame.Config;
using System;
using Slots.Common;
using System.Collections.Generic;
using Evtero.Actions;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot86
{
	internal class Slot86ReelsGame : ProgressiveBonusReelsGame
	{
		private readonly IEventAggregator _eventAggregator;

		public Slot86ReelsGame(IGameConfig gameConfig, int progressiveGameId, int maxReSpinsQuantity, Func<List<ProgressiveState>, bool> progressiveChecker, IEventAggregator eventAggregator) :
			base(gameConfig, progressiveGameId, maxReSpinsQuantity, progressiveChecker)
		{
			_eventAggregator = eventAggregator;
		}

		protected override void CreateFreeSpinAnimation()
		{
			// В конце FreeSpin'a
			GameLogic.NextProcessToFreeSpin.Animation = new LazyAction(() => _behaviorProvider.FreeSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels));
			GameLogic.NextProcessToStartFreeSpin.Animation = new LazyAction(() =>
			{
				// The count is 0 with no previous response, or when its gift spins equal its
				// current spins, and otherwise it is the current count. For example, gift 0 and
				// current 3 gives 3, so only the scatter animation plays, while gift 5 and current
				// 5 gives 0 and adds the message and the wait.
				if ((previousResponse == null ? 0 : previousResponse.giftFreeSpins == previousResponse.CurrentFreeSpins ? 0 : previousResponse.CurrentFreeSpins) <= 0)
					return new SequenceAction(new List<AbstractIntervalAction> {
						_behaviorProvider.ScatterBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels), 
						new FuncAction(() => _eventAggregator.SendMessageAsync(new Slot86Events.ShowRunningElephants()), true), 
						new TimedAction(new EmptyAction(), 2000) // Если запустить всё сразу - не правильно всё будет работать
				});
					
				return _behaviorProvider.ScatterBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
			});
			GameLogic.FreeSpinToMakeRequest.Animation = new LazyAction(() => _behaviorProvider.FreeSpinBehavior.StartSpin());
		}
	}
}
