/*
 * Builds the timed action plans a slot runs after a spin: stopping the reels, then animating and
 * sounding win lines for regular, scatter, bonus, free and auto spins. The builder turns server
 * win lines into AnimationLinesData. Item 0 of that data holds the paylines and later items hold
 * single-icon batches, and the same data is passed both to the shared line animation and to the
 * sound plans. The static Spin helpers stop each reel on its result column and restart the
 * reel-stop sound on every direction change. The Sounds helpers turn the same data into play, wait
 * and stop steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Renvatra
{
	using BaseGame = ReelsEngine.BaseGame;
	using Lines = ReelsEngine.Lines;

	public class RegularWildActionPlanBuilder: BaseGame.BaseActionPlanBuilder
	{
		/// <summary>
		/// The drawable index a symbol must show to be highlighted in the bonus animation.
		/// </summary>
		private const int BONUS_ICON_DRAW_IDX = 0;
		public RegularWildActionPlanBuilder (ReelEngine engine, Lines.ILineModel lineModel,
			IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator,
			IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons,
			IWildEnumerator wildEnumerator)
		: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator) {}

		
		/// <summary>
		/// The start-spin sound fades only after the reels have stopped and the wait for the slot
		/// stop has finished.
		/// </summary>
		public override AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels,
			BaseGame.Config.ISpinConfig config,
			IReelSoundModel sounds)
		{
			return new SequenceAction(
				RegularWildActionPlans.Spin.RegularSpinStop(engine, config.SpinStopDelay, viewReels, sounds),
				BaseGame.ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()));
		}

		public override AbstractIntervalAction BuildScatterLineAnimation(List<BaseGame.ReelNetAPI.Line> winLines,
			List<List<int>> viewReels, BaseGame.Config.ISpinConfig config,
			BaseGame.Config.IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
		{
			var data = new BaseGame.AnimationLinesData();
			var scatter = new BaseGame.AnimationLinesDataItem();
			foreach (var line in winLines.Where(p => p.LineIndex != 0))
			{
				scatter.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
			}

			// When no payline won, StartLineSound skips the winning-lines sound, which is the step
			// that would stop the start-spin sound. The plan therefore stops that sound explicitly
			// below.
			bool scatterOnly = scatter.LinesBatch.Count == 0;
			data.Add(scatter);

			var regular = new BaseGame.AnimationLinesDataItem();

			// Only the first line-0 entry is used; any further line-0 entries are ignored.
			var bonus = winLines.FirstOrDefault(p => p.LineIndex == 0);
			if (bonus != null && bonus.IconsIndexes != null)
			{
				foreach (var iconIdx in bonus.IconsIndexes)
				{
					regular.LinesBatch.Add(new Lines.ColoringLine(Evtero.Color.Yellow,
						lineModel.GetSymbolBoundLine(iconIdx).Line));
					// Icon positions are flattened row by row. With 5 reels, position 7 is reel 2,
					// row 1, and viewReels is indexed reel first, then row.
					int reelIdx = iconIdx % reelCount;
					int line1Idx = iconIdx / reelCount;
					int iconIndex = viewReels[reelIdx][line1Idx];
					regular.IconsBatch.Add(new BaseGame.IconIndex(reelIdx, line1Idx, iconIndex, true));
				}
			}
			data.Add(regular);
			var plans = new List<AbstractIntervalAction>();
			if (scatterOnly)
			{
				plans.Add(BaseGame.ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
			}
			plans.Add(new ParallelAction(
				BaseGame.ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName,
					config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
				RegularWildActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, config.BlinkIterations,
					sounds, WildIcons)
				));
			return new SequenceAction(plans);
		}

		public override AbstractIntervalAction BuildRegularLineAnimation(List<BaseGame.ReelNetAPI.Line> winLines,
			List<List<int>> viewReels, BaseGame.Config.ISpinConfig config, IReelSoundModel sounds)
		{
			var data = new BaseGame.AnimationLinesData();
			var dataItem = new BaseGame.AnimationLinesDataItem();
			// Item 0 collects all paylines. Each payline then gets its own item from
			// MakeExcludedLineDataItem, so item n holds the nth non-zero win line.
			foreach (var line in winLines.Where(line => line.LineIndex != 0))
			{
				dataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
			}
			data.Add(dataItem);

			foreach (var line in winLines.Where(p => p.LineIndex != 0))
			{
				dataItem = MakeExcludedLineDataItem(line, viewReels, -1);
				data.Add(dataItem);
			}

			// Only the line animation is wrapped in RepeatAction. The sound action from the
			// overridable hook runs in parallel and is not repeated.
			var plans = new List<AbstractIntervalAction>
			{
				new ParallelAction(
					new RepeatAction(
						BaseGame.ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName,
							config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator)),
					GetStartLineSoundAction(data, config, sounds))};
			return new SequenceAction(plans);
		}

		/// <summary>
		/// A hook that derived builders can override to replace the sound of the regular line
		/// animation.
		/// </summary>
		protected virtual AbstractIntervalAction GetStartLineSoundAction(BaseGame.AnimationLinesData data, BaseGame.Config.ISpinConfig config, IReelSoundModel sounds)
		{
			return RegularWildActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, config.BlinkIterations, sounds, WildIcons);
		}

		public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<BaseGame.ReelNetAPI.Line> winLines,
			List<List<int>> viewReels, BaseGame.Config.ISpinConfig config, IReelSoundModel sounds)
		{
			// Free spins blink the configured number of times, while auto spins blink only once.
			return BuildCommonAnimation(winLines, viewReels, config, sounds, config.BlinkIterations);
		}

		public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<BaseGame.ReelNetAPI.Line> winLines,
			List<List<int>> viewReels, BaseGame.Config.ISpinConfig config, IReelSoundModel sounds)
		{
			return BuildCommonAnimation(winLines, viewReels, config, sounds, 1);
		}

		private AbstractIntervalAction BuildCommonAnimation(List<BaseGame.ReelNetAPI.Line> winLines,
			List<List<int>> viewReels, BaseGame.Config.ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
		{
			// When there are no wins, the plan is just a pause of NoWinDelay.
			if (winLines.Count == 0)
			{
				return BaseGame.ActionPlans.Delay(config.NoWinDelay);
			}

			var data = new BaseGame.AnimationLinesData();
			var dataItem = new BaseGame.AnimationLinesDataItem();
			// Only paylines go into the data, so the line-0 entry is not passed to the animation.
			foreach (var line in winLines.Where(line => line.LineIndex != 0))
			{
				dataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
			}

			data.Add(dataItem);

			// The win sound starts before the line animation and stops once it ends.
			return new SequenceAction(
				new List<AbstractIntervalAction>
				{
					BaseGame.ActionPlans.Sounds.Play(sounds.GetWinSound()),
					BaseGame.ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName,
						config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
					BaseGame.ActionPlans.Sounds.Stop(sounds.GetWinSound())
				});
		}

		public override AbstractIntervalAction BuildBonusLineAnimation(List<BaseGame.ReelNetAPI.Line> winLines,
			List<List<int>> viewReels, BaseGame.Config.ISpinConfig config,
			BaseGame.Config.IAnticipationConfig anticipatorConfig,
			IReelSoundModel sounds)
		{
			var data = new BaseGame.AnimationLinesData();
			var dataItem = new BaseGame.AnimationLinesDataItem();

			// Collects icon positions from every win line, paylines included. A position listed by
			// several lines is kept once per listing.
			var allScatterIcons = new List<int>();
			foreach (var line in winLines)
			{
				if (line.LineIndex != 0)
				{
					dataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
				}
				allScatterIcons.AddRange(line.IconsIndexes);
			}
			data.Add(dataItem);

			dataItem = new BaseGame.AnimationLinesDataItem();
			foreach (var iconIdx in allScatterIcons)
			{
				int reelIdx = iconIdx % reelCount;
				int line1Idx = iconIdx / reelCount;
				int iconIndex = viewReels[reelIdx][line1Idx];
				// Of those positions, only the ones showing drawable 0 get a yellow outline and an
				// animated icon entry.
				if (iconIndex == BONUS_ICON_DRAW_IDX)
				{
					dataItem.LinesBatch.Add(new Lines.ColoringLine(Evtero.Color.Yellow,
						lineModel.GetSymbolBoundLine(iconIdx).Line));
					dataItem.IconsBatch.Add(new BaseGame.IconIndex(reelIdx, line1Idx, iconIndex, true));
				}
			}
			data.Add(dataItem);

			var plans = new List<AbstractIntervalAction>();
			// Uses the base game's StartLineSound overload rather than the local one used for
			// scatter wins.
			plans.Add(new ParallelAction(
				BaseGame.ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName,
					config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
				BaseGame.ActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, config.BlinkIterations,
					sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
			return new SequenceAction(plans);
		}
	}

	public static class RegularWildActionPlans
	{
		public static class Spin
		{
			/// <summary>
			/// Returns a sequence that first subscribes the sound handlers and then runs the base
			/// reel action with the given count, delay and per-reel callback.
			/// </summary>
			public static AbstractIntervalAction ReelAction(ReelEngine engine, IReelSoundModel sounds, int reelsCount,
				int reelsDelay, Action<int> reelsNumberChange)
			{
				var plans = new List<AbstractIntervalAction>();

				// Calling Stop before Play restarts the stop-reel sound, so reels that stop close
				// together each retrigger it from the start.
				System.Action<int> playstop = (obj) =>
				{
					var stopReelSound = sounds.GetStopReelSound();
					if (stopReelSound != null) {
						stopReelSound.Stop ();
						stopReelSound.Play ();
					}
				};
				// Declared before it is assigned so the lambda can remove itself from SlotsStoped.
				// It also removes playstop, so the handlers added for one spin do not fire on
				// later spins.
				System.Action unsubscribe = null;
				unsubscribe = () =>
				{
					engine.ReelDirectionChange -= playstop;
					engine.SlotsStoped -= unsubscribe;
				};
				// Subscribing inside the action ties the handlers to the moment the plan runs, not
				// to the moment it is built.
				plans.Add(new FuncAction(() =>
					{
						engine.ReelDirectionChange += playstop;
						engine.SlotsStoped += unsubscribe;
					}, true));
				plans.Add(BaseGame.ActionPlans.Spin.ReelAction(reelsCount, reelsDelay, reelsNumberChange));
				return new SequenceAction(plans);
			}

			public static AbstractIntervalAction RegularSpinStop(ReelEngine engine, int delay,
				List<List<int>> viewReels, IReelSoundModel sounds)
			{
				return new SequenceAction(
					new List<AbstractIntervalAction>
					{
						ReelAction(engine, sounds, engine.ReelConfig.ReelCount, delay, reel => engine.Stop(reel, viewReels[reel])),
						BaseGame.ActionPlans.Spin.WaitForSlotStop(engine)
					}, true);
			}
		}

		public static class Sounds
		{
			
			/// <summary>
			/// Expects animationData to hold at least item 0. Returns an EmptyAction when neither
			/// the paylines nor any icon batch produces a step.
			/// </summary>
			public static AbstractIntervalAction StartLineSound(ReelEngine engine, BaseGame.AnimationLinesData animationData,
				FastString animation,
				float blinkDuration, int blinkIterations,
				IReelSoundModel sounds, List<IconDescr> wildIcons)
			{
				var plans = new List<AbstractIntervalAction>();

				//winning lines sound 1
				if (animationData[0].LinesBatch.Count != 0)
				{
					plans.AddRange(GetWinningLinesSoundAction(blinkDuration, blinkIterations, sounds));
				}

				plans.AddRange(GetSingleLinesSoundActionList(engine, animationData, animation, blinkDuration, blinkIterations, sounds, wildIcons));

				return plans.Count > 0 ? new SequenceAction(plans) : new EmptyAction();
			}

			/// <summary>
			/// The Blink action is built with no target only to read its duration, so the win sound
			/// lasts as long as the blink sequence.
			/// </summary>
			public static List<AbstractIntervalAction> GetWinningLinesSoundAction(float blinkDuration, int blinkIterations, IReelSoundModel sounds)
			{
				return new List<AbstractIntervalAction>
					{
						BaseGame.ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()),
						BaseGame.ActionPlans.Sounds.Play(sounds.GetWinSound()),
						BaseGame.ActionPlans.Delay(BaseGame.ActionPlans.Line.Blink(null, blinkDuration, blinkIterations).Duration),
						BaseGame.ActionPlans.Sounds.Stop(sounds.GetWinSound()),
					};
			}

			public static List<AbstractIntervalAction> GetSingleLinesSoundActionList(ReelEngine engine, BaseGame.AnimationLinesData animationData, FastString animation,
				float blinkDuration, int blinkIterations,
				IReelSoundModel sounds, List<IconDescr> wildIcons)
			{
				var plans = new List<AbstractIntervalAction>();

				// foreach single icon start sound and start delay of the same amount
				for (int idx = 1; idx < animationData.Count; idx++)
				{
					if (animationData [idx].IconsBatch.Count != 0) {
						float longestOfAllSingleLinesAnimationTimes = 0;

						// The wait is the longest duration of the named animation among the
						// animated icons in the batch.
						foreach (var iconIdx in animationData [idx].IconsBatch) {
							if (iconIdx.IsAnimated) {
								var iconObj = engine.IconModel.Icon (iconIdx.DrawableIndex, true);
								AbstractIntervalAction animationDurationAction;
								if (iconObj != null && iconObj.Actions.TryGetValue (animation, out animationDurationAction)
								    && animationDurationAction.Duration > longestOfAllSingleLinesAnimationTimes) {
									longestOfAllSingleLinesAnimationTimes = animationDurationAction.Duration;
								}
							}
						}
						// Falls back to the blink duration when no icon has that animation or
						// every duration is near zero.
						longestOfAllSingleLinesAnimationTimes = longestOfAllSingleLinesAnimationTimes > 0.0001f ? longestOfAllSingleLinesAnimationTimes :
							BaseGame.ActionPlans.Line.Blink (null, blinkDuration, blinkIterations).Duration;

						// The sound comes from the first icon that is not a wild. For example,
						// drawables [9, 3, 5] with wild 9 give the sound of icon 3. A batch made
						// only of wilds uses the sound of its first icon.
						var nonWildIcons = animationData [idx].IconsBatch.Select (p => p.DrawableIndex).Except (wildIcons.Select (p => p.IconIndex)).ToList ();
						var symbolIdxToBeUsed = nonWildIcons.Count > 0 ? nonWildIcons [0] : animationData [idx].IconsBatch [0].DrawableIndex;
						var soundToBePlayed = engine.IconModel.GetIconSound (symbolIdxToBeUsed);

						// Batches are sounded one after another, each playing for its own wait
						// time.
						plans.Add (BaseGame.ActionPlans.Sounds.Play (soundToBePlayed));
						plans.Add (BaseGame.ActionPlans.Delay (longestOfAllSingleLinesAnimationTimes));
						plans.Add (BaseGame.ActionPlans.Sounds.Stop (soundToBePlayed));
					}
				}

				return plans;
			}
		}
	}
}
