/*
 * Builds the reel action plans for this slot and switches between the base game's spin plans and a
 * respin path handled by WildQueensRespinPlanBuilder. BuildStartSpinPlan picks the path: when the
 * response reports respins, or ForceRespinOnNext was called, it splits the reels into bonus and
 * respinning sets. It keeps those sets in fields, which BuildStopAnticipatedSpinPlan reads to
 * choose the matching stop plan, so the two calls must come in that order for each spin. On the
 * normal path, the stop is built by a local anticipation routine that schedules reel stops,
 * slowdowns and anticipation effects from the icons each reel will show. Free-spin win animations
 * also lower the free-spin background sound for their duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Evtero;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensActionPlanBuilder : BaseActionPlanBuilder
	{
		/// <summary>
		/// Divisor and multiplier for the free-spin sound volume: 1.0 becomes 0.4 during line
		/// animations and goes back to 1.0 afterwards.
		/// </summary>
		private const float LowSoundMultiplier = 2.5f;

		/// <summary>
		/// Null on the normal spin path; non-null while a respin is being played.
		/// BuildStopAnticipatedSpinPlan branches on this.
		/// </summary>
		private List<int> _respinReels;
		private List<int> _bonusReels;
		private readonly ReelEngine _engine;
		/// <summary>
		/// The number of matching icons needed per anticipator, by index: anticipator 0 needs 2 and
		/// anticipator 1 needs 3. The config may hold at most two anticipation icons, or the lookup
		/// goes out of range.
		/// </summary>
		private readonly int[] _minIconsForWin = new int[] { 2, 3 };
		private readonly ResponseWrapper _responseWrapper;
		private readonly BaseSoundSceneObject _fsSound;
		private readonly WildQueensRespinPlanBuilder _rpb;

		public WildQueensActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
			FastString animationName, IList<IReelAnimationActivator> anticipatorActivator,
			IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
			WildQueensRespinPlanBuilder respinPlanBuilder, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, ResponseWrapper responseWrapper, BaseSoundSceneObject fsSound)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
			_engine = engine;
			_responseWrapper = responseWrapper;
			_fsSound = fsSound;
			_rpb = respinPlanBuilder;
		}

		private bool _isForceRespin;
		private List<int> _forcedIndexes;

		/// <summary>
		/// Sets a one-shot flag that makes the next BuildStartSpinPlan take the respin path, using
		/// these indexes instead of the response's.
		/// </summary>
		public void ForceRespinOnNext(List<int> indexes)
		{
			_isForceRespin = true;
			_forcedIndexes = indexes;
		}

		public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
		{
			// With no respins reported and no forced respin, clears _respinReels so the matching
			// stop plan also uses the normal anticipation path.
			if (_responseWrapper.GetRespinCount() == 0 && !_isForceRespin)
			{
				_respinReels = null;
				return base.BuildStartSpinPlan(config, sounds, anticipatorConfig);
			}

			var restoredIconsIndexes = _isForceRespin ? _forcedIndexes : _responseWrapper.GetSpinResult().restoredIconsIndexes;
			// Each restored icon index modulo the reel count names a reel that holds still. With 5
			// reels, indexes [1, 6, 13] give bonus reels [1, 3].
			_bonusReels = restoredIconsIndexes.Select(i => i % _engine.ReelConfig.ReelCount).Distinct().ToList();
			// Every reel not in the bonus set respins; with 5 reels and bonus reels [1, 3], this
			// gives [0, 2, 4].
			_respinReels = Enumerable.Range(0, _engine.ReelConfig.ReelCount).Except(_bonusReels).ToList();
			// The force flag is consumed here, so a forced respin applies to one spin only.
			_isForceRespin = false;
			return _rpb.BuildStartRespinPlan(_respinReels, _bonusReels, config, sounds);
		}

		public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
		{
			// On the normal path, runs the anticipation stop sequence and then fades out the
			// start-spin sound.
			if (_respinReels == null)
				return new SequenceAction(new List<AbstractIntervalAction> { AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds), global::ReelsEngine.BaseGame.ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()) }, true);

			// Reuses the reel split made in BuildStartSpinPlan, so the stop animates the same
			// reels that started spinning.
			return _rpb.BuildStopRespinPlan(_respinReels, _bonusReels, spinConfig.SpinStopDelay, viewReels, sounds);
		}

		protected override AnimationLinesDataItem MakeExcludedLineDataItem(ReelsEngine.BaseGame.ReelNetAPI.Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
		{
			var item = base.MakeExcludedLineDataItem(winLine, viewReels, wildIconIndex);
			foreach (var iconIndex in item.IconsBatch)
			{
				// Edits the base item's icon entries in place: an entry whose stopped icon index
				// is negative is moved one line up.
				if (engine.GetStopedIconIndex(iconIndex.Reel, iconIndex.Line) < 0)
					iconIndex.Line--;
			}
			return item;
		}

		#region Animation Plans
		public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<ReelsEngine.BaseGame.ReelNetAPI.Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
		{
			var animPlan = base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds);
			// Without win lines, the plan is returned unchanged and the volume is never touched.
			if (winLines.Count > 0)
				return new SequenceAction(
					new FuncAction(() =>
					{
						// Divides before the animation and the closing action multiplies back, so
						// the pair restores the original volume only if both actions run.
						_fsSound.SoundModel.Volume /= LowSoundMultiplier;
					}, true),
					animPlan,
					new FuncAction(() =>
					{
						_fsSound.SoundModel.Volume *= LowSoundMultiplier;
					}, true)
					);
			return animPlan;
		}
		#endregion Animation Plans

		/// <summary>
		/// Builds one sequence that stops each reel in order. For each anticipator, reelAmounts
		/// counts how many of its reels show its icon, amounts counts how many of its reels have
		/// been reached, and isFinished marks an anticipator whose win is already impossible.
		/// </summary>
		private AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
		{
			int[] amounts = new int[config.AnticipationIcons.Length];
			int[] reelAmounts = new int[config.AnticipationIcons.Length];
			bool[] isFinished = new bool[config.AnticipationIcons.Length];
			List<AbstractIntervalAction> actionPlansList = new List<AbstractIntervalAction>();

			Vector2D velocity = new Vector2D(0, config.AnticipatedSpinSpeed);
			// Plays the stop-reel sound each time the engine raises ReelDirectionChange. It is
			// subscribed at the start of the sequence and removed at the end.
			System.Action<int> playstop = obj =>
			{
				BaseSoundSceneObject sound = sounds.GetStopReelSound();
				sound?.Play();
			};
			actionPlansList.Add(new FuncAction(() => engine.ReelDirectionChange += playstop, true));
			for (int reel = 0; reel < viewReels.Count; reel++)
			{
				int closureReel = reel;
				// Remembers where this reel's delay sits so the delay can be lengthened below once
				// an anticipator is close to winning.
				int index = actionPlansList.Count;

				actionPlansList.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));

				actionPlansList.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel]), true));

				// Actions inserted at this position run right after this reel's stop call, ahead
				// of anything appended later for the same reel.
				int insertPosition = actionPlansList.Count;
				for (int anticipator = 0; anticipator < config.AnticipationIcons.Length; anticipator++)
				{
					// Skips anticipators already decided and reels that are not among this
					// anticipator's reels.
					if (isFinished[anticipator] || Array.IndexOf(config.AnticipationReels[anticipator], reel) == -1)
						continue;

					int count = _minIconsForWin[anticipator];

					amounts[anticipator]++;
					int closureAnticipator = anticipator;

					// When enough icons are already shown to be one short of a win, this reel's
					// delay becomes ContinueDurationAnticipating. With count 3 and two icons on
					// earlier reels, the next eligible reel stops after the longer delay.
					if (reelAmounts[closureAnticipator] >= count - 1)
						actionPlansList[index] = ActionPlans.Delay(config.ContinueDurationAnticipating);

					if (viewReels[reel].Contains(config.AnticipationIcons[anticipator]))
					{
						reelAmounts[closureAnticipator]++;

						// Reaching one short of the threshold starts anticipation. After this reel
						// stops, the acceleration sound plays and every later reel's velocity
						// changes to AnticipatedSpinSpeed over AcceleratedDuration.
						if (reelAmounts[closureAnticipator] == count - 1)
						{
							List<AbstractIntervalAction> list = new List<AbstractIntervalAction>()
							{
								ActionPlans.Spin.WaitForStopReel(engine, closureReel),
								global::ReelsEngine.BaseGame.ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()),
								new FuncAction(() =>
								{
									for (int reelIndex = closureReel + 1; reelIndex < engine.ReelConfig.ReelCount; reelIndex++)
									{
										engine.ChangeVelocity(reelIndex, velocity, config.AcceleratedDuration);
									}
								}, true)
							};

							actionPlansList.Insert(insertPosition, new SequenceAction(list, true));
						}
						else
							actionPlansList.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));

						int activatorIndex = anticipator;
						actionPlansList.Add(new FuncAction(() =>
						{
							anticipatorActivators[activatorIndex].Start(closureReel, closureAnticipator, -1, config.AnticipationIcons[closureAnticipator]);
							BaseSoundSceneObject sound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
							sound?.Play();
						}, true));
					}
					else if (config.AnticipationReels[anticipator].Length - amounts[anticipator] + reelAmounts[closureAnticipator] < count)
					{
						if (reelAmounts[closureAnticipator] != 0)
						{
							actionPlansList.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
							actionPlansList.Add(global::ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
							int activatorIndex = anticipator;
							// Captured while the plan is built, so the Stop calls in the action
							// use the counts as they stood at this reel.
							bool isLose = reelAmounts[anticipator] < count;
							actionPlansList.Add(new FuncAction(() =>
							{
								for (int reelIndex = 0; reelIndex < config.AnticipationReels[closureAnticipator].Length; reelIndex++)
								{
									if (isLose)
										anticipatorActivators[activatorIndex].Stop(config.AnticipationReels[closureAnticipator][reelIndex], closureAnticipator, -1, closureAnticipator);
									BaseSoundSceneObject sound = sounds.GetAnticipatorSound(reelIndex, closureAnticipator);
									sound?.Stop();
								}
							}, true));
						}

						// Marks the anticipator finished even when no icon was found, so later
						// reels skip it.
						isFinished[anticipator] = true;
					}
				}
			}

			// The cleanup waits for the last reel, then stops every anticipator sound and the
			// acceleration sound and removes the stop-sound handler.
			actionPlansList.Add(ActionPlans.Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));
			actionPlansList.Add(new FuncAction(() =>
			{
				for (int anticipator = 0; anticipator < config.AnticipationIcons.Length; anticipator++)
				{
					for (int reelIndex = 0; reelIndex < config.AnticipationReels[anticipator].Length; reelIndex++)
					{
						BaseSoundSceneObject sound = sounds.GetAnticipatorSound(config.AnticipationReels[anticipator][reelIndex], anticipator);
						sound?.Stop();
					}
				}
			}, true));

			actionPlansList.Add(global::ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
			actionPlansList.Add(new FuncAction(() => engine.ReelDirectionChange -= playstop, true));

			return new SequenceAction(actionPlansList, true);
		}
	}
}
