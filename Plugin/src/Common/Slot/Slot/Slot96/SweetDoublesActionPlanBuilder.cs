/*
 * Builds the action sequences that start the reels, stop them with anticipation, and play scatter
 * and line animations with sounds. At stop time FindTheSameReels finds the first run of identical
 * adjacent columns. Those reels get borders and a sound from the shared
 * SweetDoublesSpecificAnticipatorBorders, one repeated spinning icon from the engine's
 * SweetDoublesIconEnumerator, and one common stop action. Other reels stop one by one; their
 * delays grow and later reels speed up as anticipation icons near MinIconsForWin. The border,
 * enumerator and velocity calls happen while the stop plan is built, and everything else is queued
 * as actions that run in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using BaseGame = ReelsEngine.BaseGame;
using Line = ReelsEngine.BaseGame.ActionPlans.Line;
using Sounds = ReelsEngine.BaseGame.ActionPlans.Sounds;
using Spin = ReelsEngine.BaseGame.ActionPlans.Spin;

namespace Plugin.Common.Slot.Slot.Slot96
{
	/// <summary>
	/// Предоставляет методы для формирования планов действий передвижения и остановки цилиндров в ходе игры на сложивающихся парах
	/// </summary>
	internal class SweetDoublesActionPlanBuilder : NWaysActionPlanBuilder
	{
		private readonly SweetDoublesIconEnumerator _enumerator;
		/// <summary>
		/// Started when a stop plan is built and stopped by a queued action once the identical
		/// reels have stopped; the owning component also stops it in its Run.
		/// </summary>
		private readonly SweetDoublesSpecificAnticipatorBorders _borders;

		public SweetDoublesActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
		                                     FastString animationName,
		                                     IList<IReelAnimationActivator> anticipatorActivator,
		                                     IReelAnimationActivator wildActivator,
		                                     IReelAnimationActivator featureActivator, List<IconDescr> wildIcons,
		                                     IWildEnumerator wildEnumerator,
		                                     SweetDoublesSpecificAnticipatorBorders borders)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
			       wildIcons, wildEnumerator, new List<int> {0})
		{
			_borders = borders;
			// Unchecked cast: AnticipationSpinStop uses this field directly, so the engine must
			// hold a SweetDoublesIconEnumerator, such as
			// SweetDoublesSlotParams.CreateIconEnumerator returns.
			_enumerator = engine.IconEnumerator as SweetDoublesIconEnumerator;
		}

		/// <summary>
		/// Runs the full stop sequence, then fades out the loop sound that BuildStartSpinPlan
		/// began.
		/// </summary>
		public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels,
		                                                                    IAnticipationConfig config,
		                                                                    ISpinConfig spinConfig,
		                                                                    IReelSoundModel sounds)
		{
			return new SequenceAction(new List<AbstractIntervalAction>
			{
				AnticipationSpinStop(viewReels, config, spinConfig, anticipatorActivator, sounds),
				Sounds.FadeStop(sounds.GetStartSpinSound())
			}, true);
		}

		/// <summary>
		/// Previous wild and anticipator animations and drawn lines are cleared before the looping
		/// spin sound starts and the reels accelerate to SpinSpeed over AccelerationDuration.
		/// </summary>
		public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config,
		                                                          IReelSoundModel sounds,
		                                                          IAnticipationConfig anticipatorConfig)
		{
			return new SequenceAction(
				BuildStopWildPlan(),
				BuildStopAnticipatorAnimations(anticipatorConfig),
				Line.ClearLines(lineRenderer),
				Sounds.PlayLooping(sounds.GetStartSpinSound()),
				Spin.SpinStart(engine, 0, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration));
		}

		private AbstractIntervalAction AnticipationSpinStop(List<List<int>> viewReels,
		                                                    IAnticipationConfig config,
		                                                    ISpinConfig spinConfig,
		                                                    IList<IReelAnimationActivator> anticipatorActivators,
		                                                    IReelSoundModel sounds)
		{
			// Per-icon counters of which only slot 0 changes: repeats[0] counts reels passed that
			// count toward anticipation, and repeatsIcons[0] counts those showing the first
			// anticipation icon.
			var repeats = new int[config.AnticipationIcons.Length];
			var repeatsIcons = new int[config.AnticipationIcons.Length];
			// Set once the icon can no longer reach MinIconsForWin; later ordinary reels then skip
			// all anticipation bookkeeping.
			bool isSpinLose = false;

			var actions = new List<AbstractIntervalAction>();
			var velocity = new Vector2D(0, config.AnticipatedSpinSpeed);

			List<int> theSameReels = FindTheSameReels(viewReels);

			// Runs now, at build time, not as a queued action; the velocity changes below do too.
			_borders.Start(theSameReels);
			// While set, every reel in the run spins the icon drawn for its lowest reel, so the
			// columns look identical until ResetSpecificReels.
			_enumerator.SetSpecificReels(theSameReels);

			foreach (int reel in theSameReels)
			{
				engine.ChangeVelocity(reel, velocity, config.AcceleratedDuration);
			}

			// Restarts the reel stop sound on each direction change and ignores the reel index;
			// the first queued action subscribes it and the last removes it.
			Action<int> playstop = obj =>
			{
				var sound = sounds.GetStopReelSound();
				if (sound != null)
				{
					sound.Stop();
					sound.Play();
				}
			};
			actions.Add(new FuncAction(() => engine.ReelDirectionChange += playstop));

			var isSoundAccelerationPlayed = false;
			for (int i = 0; i < viewReels.Count; i++)
			{
				var closureReel = i;
				// Index of this reel's first action; for an ordinary reel it is the SpinStopDelay
				// that may be swapped for the anticipation delay below.
				int actionsCountBeforeStopReel = actions.Count;
				// True only at the run's first reel, because the run is consecutive and ascending
				// and the list is emptied afterwards.
				if (theSameReels.Contains(closureReel))
				{
					// Copy for the lambda, since theSameReels is cleared later in this iteration.
					var antReels = new List<int>(theSameReels);
					actions.Add(BaseGame.ActionPlans.Delay(config.ContinueDurationAnticipating));
					actions.Add(new FuncAction(() =>
					{
						_enumerator.ResetSpecificReels();
						foreach (var reel in antReels)
						{
							// All reels take the first reel's column, which matches theirs entry
							// for entry.
							engine.Stop(reel, viewReels[closureReel]);
						}
					}));
					actions.Add(BaseGame.ActionPlans.Delay(spinConfig.SpinStopDelay));

					// Every reel of the run counts as passed, whether or not it is listed in
					// AnticipationReels[0]; those with the icon also raise repeatsIcons[0] and
					// queue an anticipator start.
					for (int a = 0; a < theSameReels.Count; a++)
					{
						repeats[0]++;
						int reel = theSameReels[a];
						if (viewReels[reel].Contains(config.AnticipationIcons[0]))
						{
							repeatsIcons[0]++;
							ReelAnticipatorStart(config, anticipatorActivators, sounds, actions, reel);
						}
					}

					actions.Add(new FuncAction(() => _borders.Stop(), false));

					theSameReels.Clear();
					// Skips the rest of the run: entered at i = 1 with run {1, 2, 3}, i becomes 3
					// and the loop goes on at reel 4.
					i += antReels.Count - 1;

					// A win is out of reach when an icon on every remaining anticipation reel
					// would still fall short. Example: 5 anticipation reels, 3 passed, 0 icons and
					// MinIconsForWin 3 give 5 - 3 + 0 = 2 < 3.
					if (config.AnticipationReels[0].Length - repeats[0] + repeatsIcons[0] < config.MinIconsForWin[0])
					{
						bool isLose = repeatsIcons[0] < config.MinIconsForWin[0];
						if (isLose)
						{
							isSpinLose = true;
						}
						actions.Add(new FuncAction(() =>
						{
							for (int j = 0; j < config.AnticipationReels[0].Length; j++)
							{
								if (isLose)
								{
									anticipatorActivators[0].Stop(config.AnticipationReels[0][j], -1, config.AnticipationIcons[0]);
								}
								StopAnticipatorSound(sounds, config.AnticipationReels[0][j], config.AnticipationIcons[0]);
							}
						}, true));
					}

					// The acceleration sound starts at most once, when one more icon would be
					// enough and reels remain to stop.
					if (i + 1 < viewReels.Count && repeatsIcons[0] >= config.MinIconsForWin[0] - 1 &&
					    !isSoundAccelerationPlayed)
					{
						isSoundAccelerationPlayed = true;
						actions.Add(BaseGame.ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
					}
				}
				else
				{
					actions.Add(BaseGame.ActionPlans.Delay(spinConfig.SpinStopDelay));

					actions.Add(new FuncAction(() => { engine.Stop(closureReel, viewReels[closureReel]); }));

					// Once started, the acceleration sound restarts after each later stop except
					// the last reel's.
					if (isSoundAccelerationPlayed && i + 1 < viewReels.Count)
					{
						var accelerateSound = sounds.GetReelAccelerationSound();
						actions.Add(BaseGame.ActionPlans.Sounds.Stop(accelerateSound));
						actions.Add(BaseGame.ActionPlans.Sounds.Play(accelerateSound));
					}

					var delayIndex = actions.Count;

					if (!isSpinLose && Array.IndexOf(config.AnticipationReels[0], i) != -1)
					{
						repeats[0]++;
						if (repeatsIcons[0] >= config.MinIconsForWin[0] - 1)
						{
							// One icon short of a win, so this reel's pause becomes
							// ContinueDurationAnticipating. Example: MinIconsForWin 3 with two
							// icons already seen.
							actions[actionsCountBeforeStopReel] = BaseGame.ActionPlans.Delay(config.ContinueDurationAnticipating);
						}

						if (viewReels[i].Contains(config.AnticipationIcons[0]))
						{
							repeatsIcons[0]++;
							// This icon leaves exactly one more needed. After this reel stops, the
							// acceleration sound starts if it has not yet, and every later reel
							// switches to AnticipatedSpinSpeed.
							if (repeatsIcons[0] == config.MinIconsForWin[0] - 1)
							{
								var subActions = new List<AbstractIntervalAction> {Spin.WaitForStopReel(engine, closureReel)};

								if (!isSoundAccelerationPlayed)
								{
									subActions.Add(BaseGame.ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
									isSoundAccelerationPlayed = true;
								}

								subActions.Add(new FuncAction(() =>
								{
									for (int j = closureReel + 1; j < engine.ReelConfig.ReelCount; j++)
									{
										engine.ChangeVelocity(j, velocity, config.AcceleratedDuration);
									}
								}, true));
								actions.Insert(delayIndex, new SequenceAction(subActions, true));
							}
							else
							{
								actions.Add(Spin.WaitForStopReel(engine, closureReel));
							}

							ReelAnticipatorStart(config, anticipatorActivators, sounds, actions, closureReel);
						}
						else if (config.AnticipationReels[0].Length - repeats[0] + repeatsIcons[0] < config.MinIconsForWin[0])
						{
							// Win out of reach: if any icon was seen, anticipator sounds stop once
							// this reel lands, and so do the anticipators when the count is below
							// MinIconsForWin. Either way the spin is marked lost.
							if (repeatsIcons[0] != 0)
							{
								actions.Add(Spin.WaitForStopReel(engine, closureReel));
								bool isLose = repeatsIcons[0] < config.MinIconsForWin[0];
								actions.Add(new FuncAction(() =>
								{
									for (int j = 0; j < config.AnticipationReels[0].Length; j++)
									{
										if (isLose)
										{
											anticipatorActivators[0].Stop(config.AnticipationReels[0][j], 0, config.AnticipationIcons[0], 0);
										}

										StopAnticipatorSound(sounds, config.AnticipationReels[0][j], config.AnticipationIcons[0]);
									}
								}, true));
							}

							isSpinLose = true;
						}
					}
				}
			}

			// Cleanup after the last reel stops; anticipator sounds are looked up with the first
			// anticipation icon for every listed reel.
			actions.Add(Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));
			actions.Add(new FuncAction(() =>
			{
				for (int j = 0; j < config.AnticipationIcons.Length; j++)
				{
					for (int k = 0; k < config.AnticipationReels[j].Length; k++)
					{
						StopAnticipatorSound(sounds, config.AnticipationReels[j][k], config.AnticipationIcons[0]);
					}
				}
			}, true));
			actions.Add(BaseGame.ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
			actions.Add(new FuncAction(() => engine.ReelDirectionChange -= playstop));

			return new SequenceAction(actions, true);
		}

		/// <summary>
		/// The free spins line animation finishes before the base scatter animation starts.
		/// </summary>
		public override AbstractIntervalAction BuildScatterLineAnimation(List<BaseGame.ReelNetAPI.Line> winLines,
		                                                                 List<List<int>> viewReels, ISpinConfig config,
		                                                                 IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
		{
			return new SequenceAction(
				new[]
				{
					BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds),
					base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds)
				});
		}

		/// <summary>
		/// Stops the spin loop sound, starts wilds, runs line animations alongside their sounds,
		/// then stops wilds.
		/// </summary>
		protected override List<AbstractIntervalAction> MakeScatterSequenceActions(List<List<int>> viewReels,
		                                                                           ISpinConfig config,
		                                                                           IReelSoundModel sounds,
		                                                                           List<AbstractIntervalAction> startWilds,
		                                                                           List<AbstractIntervalAction> stopWilds,
		                                                                           AnimationLinesData data)
		{
			var subActions = new List<AbstractIntervalAction>();

			subActions.Add(BaseGame.ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
			subActions.Add(new ParallelAction(startWilds));
			subActions.Add(new ParallelAction(
				Line.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration,
				                         config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
				StartLineSound(engine,
				               data, animationName,
				               config.BlinkDuration,
				               config.BlinkIterations, sounds,
				               WildIcons,
				               WildEnumerator, viewReels, wildActivator)));
			subActions.Add(new ParallelAction(stopWilds));

			return subActions;
		}

		/// <summary>
		/// Builds the sound track that runs beside the line animations. Entry 0 adds only a pause:
		/// one blink cycle, or the cycle animation of its first wild. Each later entry plays one
		/// icon's sound for its longest animation and then stops it. At least one entry is
		/// required, and EmptyAction comes back when nothing was added.
		/// </summary>
		public static AbstractIntervalAction StartLineSound(ReelEngine engine, AnimationLinesData animationData,
		                                                    FastString animation, float blinkDuration,
		                                                    int blinkIterations, IReelSoundModel sounds,
		                                                    List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
		                                                    List<List<int>> viewReels,
		                                                    IReelAnimationActivator wildActivator = null)
		{
			var subActions = new List<AbstractIntervalAction>();

			if (animationData[0].LinesBatch.Count == 0)
			{
			}
			else
			{
				float duration = Line.Blink(null, blinkDuration, blinkIterations).Duration;
				if (wildActivator != null && animationData[0].Wilds.Count > 0)
				{
					//Находим дикий в выигрышной линии
					var wild =
						animationData[0].IconsBatch.FindAll(p => wildIcons.Any(wild1 => wild1.IconIndex == p.DrawableIndex))
							.FirstOrDefault();
					if (wild != null)
						duration = wildActivator.AnimationDuration(wild.Reel, wild.Line, wild.DrawableIndex,
						                                           WildActivator.CycleAnimation);
				}
				subActions.Add(BaseGame.ActionPlans.Delay(duration));
			}

			for (int i = 1; i < animationData.Count; i++)
			{
				var longest = 0f;
				var iconDrawable = -1;
				foreach (var iconIndex in animationData[i].IconsBatch)
				{
					if (iconIndex.IsAnimated)
					{
						var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true, iconIndex.Reel);
						AbstractIntervalAction action;
						if (icon != null && icon.Actions.TryGetValue(animation, out action) && action.Duration > longest)
						{
							longest = action.Duration;
						}
						// With wilds present, the wild cycle duration replaces longest instead of
						// being compared with it; the last wild in the batch supplies the index.
						if (animationData[i].Wilds.Count > 0 && wildActivator != null)
						{
							//Находим дикий в выигрышной линии
							var drawableIndex = -1;
							foreach (
								var wild in
									animationData[i].IconsBatch.Where(
										batchIcon => wildIcons.Any(wild1 => wild1.IconIndex == batchIcon.DrawableIndex)))
							{
								drawableIndex = wild.DrawableIndex;
							}
							if (drawableIndex != -1)
							{
								var index = wildEnumerator.GetIconIndex(drawableIndex, iconIndex.Reel, viewReels);
								longest = wildActivator.AnimationDuration(iconIndex.Reel, iconIndex.Line, index,
								                                          WildActivator.CycleAnimation);
							}
						}
						// The sound comes from the first animated icon that is neither wild nor
						// drawable index 2, or else from the batch's first icon.
						if (iconDrawable == -1)
						{
							if (wildIcons.Any(wildIcon => wildIcon.IconIndex == iconIndex.DrawableIndex)
							    || iconIndex.DrawableIndex == 2)
							{
							}
							else
							{
								iconDrawable = iconIndex.DrawableIndex;
							}
						}
					}
				}

				if (iconDrawable == -1 && animationData[i].IconsBatch.Count > 0)
				{
					iconDrawable = animationData[i].IconsBatch.First().DrawableIndex;
				}

				var sound = engine.IconModel.GetIconSound(iconDrawable);
				subActions.Add(BaseGame.ActionPlans.Sounds.Play(sound));
				subActions.Add(BaseGame.ActionPlans.Delay(longest));
				subActions.Add(BaseGame.ActionPlans.Sounds.Stop(sound));
			}
			if (subActions.Count > 0)
			{
				return new SequenceAction(subActions);
			}
			return new EmptyAction();
		}

		private static void StopAnticipatorSound(IReelSoundModel sounds, int reelIndex, int iconIndex)
		{
			var sound = sounds.GetAnticipatorSound(reelIndex, iconIndex);
			if (sound != null)
				sound.Stop();
		}

		/// <summary>
		/// Queues, and does not run, the start of the first anticipator on the reel with the first
		/// anticipation icon, which also silences that reel's anticipator sound.
		/// </summary>
		private static void ReelAnticipatorStart(IAnticipationConfig config,
		                                         IList<IReelAnimationActivator> anticipatorActivators,
		                                         IReelSoundModel sounds,
		                                         List<AbstractIntervalAction> actions, int antReel)
		{
			actions.Add(new FuncAction(() =>
			{
				int index = config.AnticipationIcons[0];
				anticipatorActivators[0].Start(antReel, -1, index, index);

				StopAnticipatorSound(sounds, antReel, index);
			}));
		}

		/// <summary>
		/// Returns the first run of consecutive identical columns in ascending order. Example:
		/// columns A, B, B, B, C, C match at pairs (1,2) and (2,3), then (3,4) differs and the
		/// result is {1, 2, 3}; the C, C pair is left out. No match, or a single reel, gives an
		/// empty list.
		/// </summary>
		private List<int> FindTheSameReels(List<List<int>> viewReels)
		{
			var reels = new List<int>();
			bool isFindSameIcons = false;
			for (int i = 0; i < viewReels.Count - 1; i++)
			{
				var firstReel = i;
				var secondReel = i + 1;
				var firstList = viewReels[firstReel];
				var secondList = viewReels[secondReel];
				var isSameReels = true;
				// Rows are compared up to the first column's length, so the second column needs at
				// least as many.
				for (int j = 0; j < viewReels[i].Count; j++)
				{
					if (firstList[j] != secondList[j])
					{
						isSameReels = false;
						break;
					}
				}
				if (isSameReels)
				{
					isFindSameIcons = true;
					if (!reels.Contains(firstReel))
						reels.Add(firstReel);

					if (!reels.Contains(secondReel))
						reels.Add(secondReel);
				}
				else if (isFindSameIcons)
				{
					// A mismatch after a match ends the scan, keeping only the first run.
					break;
				}
			}

			return reels;
		}
	}
}
