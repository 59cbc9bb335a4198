/*
 * Supplies the animations for each respins state transition. A per-reel sticked cache, sized to
 * RespinnedReels, is filled from restored icon indexes when respins move to a request. The stop
 * plan and the start plan both read this cache, so only unsticked reels spin, and it is cleared
 * when respins end. When every respinned reel is sticked, the start and stop animations are empty.
 */
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Plugin.Common.Slot.RespinsSlot;
using Plugin.Common.Slot.Slot.Slot106;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions;
using System.Collections.Generic;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodRespinsAnimationBuilder : DefaultRespinsAnimationBuilder
	{
		private readonly RobinHoodRespinsInfo _info;
		private readonly RobinHoodRespinsBigVideo _video;
		private readonly RobinHoodRespinsStickyActivator _stickyActivator;
		private readonly RespinsAnimationContext _context;
		private readonly RobinHoodReelParams _parameters;
		private readonly RobinHoodActionPlanBuilder _planBuilder;
		private readonly bool[] _stickedReelsCache;
		private readonly IEventAggregator _eventAggregator;

		public RobinHoodRespinsAnimationBuilder(RobinHoodReelParams parameters, RobinHoodActionPlanBuilder actionPlanBuilder,
			RespinsAnimationContext context, RobinHoodRespinsInfo info, RobinHoodRespinsBigVideo video,
			RobinHoodRespinsStickyActivator stickyActivator, IEventAggregator eventAggregator) : base(actionPlanBuilder, context)
		{
			_context = context;
			_info = info;
			_video = video;
			_stickyActivator = stickyActivator;
			_parameters = parameters;
			_planBuilder = actionPlanBuilder;
			_eventAggregator = eventAggregator;
			_stickedReelsCache = new bool[parameters.RespinnedReels.Count];
		}

		public override AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current)
		{
			return new FuncAction(() => _video.Show(_parameters.Character));
		}

		public override AbstractIntervalAction MakeRequestToStopRespinsAnimation(SpinResponse current)
		{
			// Every respinned reel is sticked, so no reel needs stopping.
			if (_stickedReelsCache.All(x => x))
			{
				return new EmptyAction();
			}

			return _planBuilder.BuildStopRespinPlan(_stickedReelsCache, current.ReSpinCount, current.ViewReels, current.WinLines,
				_context.ReelsGame.GameConfig.AnticipationConfig, _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel);
		}

		public override AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
		{
			return new SequenceAction(
				current.WinLines.Count > 0 ? base.StopToBeginRespinsAnimation(current) : new EmptyAction(),
				new FuncAction(() => _video.Show(_parameters.Character)),
				Sounds.Stop(_context.GameEnvironment.RegularSpinSoundModel.GetStartSpinSound()));
		}

		public override AbstractIntervalAction StopToRespinsAnimation(SpinResponse current)
		{
			_eventAggregator.SendMessageAsync(new Events.SlotEvents.PopupIsOpened(), null);
			return base.StopToRespinsAnimation(current);
		}

		public override AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current)
		{
			var viewReels = current.ViewReels;
			var icons = new List<IconIndex>();
			// Sticky icons use the character id plus 13, and wild cells use the fixed 20; for
			// example, character 3 gives 16.
			var characterIndex = _parameters.Character + 13;
			const int wild = 20;
			if (_context.SpinResult.restoredIconsIndexes != null && _context.SpinResult.restoredIconsIndexes.Count > 0)
			{
				var restoredIconsIndexes = _context.SpinResult.restoredIconsIndexes;
				var reelView = _context.ReelsGame.ReelEngine.ReelConfig;
				var tapes = new int[_parameters.RespinnedReels.Count];
				foreach (var restoInd in restoredIconsIndexes)
				{
					// Restored indexes run row by row across ReelCount columns, so index 8 with 6
					// reels is reel 2, position 1. Only reels within the RespinnedReels count are
					// tracked.
					var reelInd = restoInd % reelView.ReelCount;
					var tapeInd = restoInd / reelView.ReelCount;
					if (reelInd < _parameters.RespinnedReels.Count)
					{
						// A reel becomes sticked once its count of restored cells reaches its
						// RespinnedReels value; for example, value 3 needs three restored cells.
						// The cache is never reset here, so sticked reels stay sticked until
						// StopToEndRespinsAnimation.
						_stickedReelsCache[reelInd] = ++tapes[reelInd] >= _parameters.RespinnedReels[reelInd];
						var index = viewReels[reelInd][tapeInd] == _parameters.WildId ? wild : characterIndex;
						icons.Add(new IconIndex(reelInd, tapeInd, index, true));
					}
				}
			}

			if (_stickedReelsCache.All(x => x))
			{
				return new EmptyAction();
			}
			// The wait lasts as long as the character icon's action under the empty name, so the
			// sticky animation finishes before the reels start.
			var duration = _context.ReelsGame.ReelEngine.IconModel.Icon(_parameters.Character, true)
				.Actions[string.Empty].Duration;
			return new SequenceAction(
				new FuncAction(() =>
				{
					_info.Show(current.ReSpinCount);
					_stickyActivator.StickOnIcons(icons);
					_stickyActivator.StartStickyAnimation(characterIndex);
				}),
				new EmptyAction().WithDuration(duration), //wait sticky
				new FuncAction(() => _stickyActivator.StopStickyAnimation(characterIndex)),
				_planBuilder.BuildStartRespinPlan(_stickedReelsCache,
					_context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel));
		}

		public override AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current)
		{
			// Read before the cache is cleared, so Hide learns whether every reel had been
			// sticked.
			var skipped = _stickedReelsCache.All(x => x);
			for (int i = 0; i < _stickedReelsCache.Length; i++)
			{
				_stickedReelsCache[i] = false;
			}

			return new SequenceAction(
				new FuncAction(() =>
				{
					_info.Hide(skipped);
					_stickyActivator.ClearIcons();
				}),
				_video.Hide(),
				current.FreeSpins.Count > 0 ? base.StopToEndRespinsAnimation(current) : new EmptyAction());
		}
	}
}
