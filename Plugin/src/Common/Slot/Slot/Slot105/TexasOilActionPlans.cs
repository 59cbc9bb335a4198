/*
 * Builds the reel-stop sequence with anticipation. Each reel gets a delay followed by a stop. For
 * each anticipator whose reels include that reel, the code counts the reels it has seen and the
 * reels that show the icon. When the number of hits reaches one less than MinIconsForWin[0], it
 * plays an acceleration sound and speeds up every later reel, and the next reels get the longer
 * ContinueDurationAnticipating delay. Once the remaining reels can no longer reach the minimum,
 * the anticipator is stopped and marked finished. A stop-sound handler is attached by the first
 * action and detached by the last one.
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

namespace Plugin.Common.Slot.Slot.Slot105
{
	internal static class TexasOilActionPlans
	{
		public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig,
			IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
		{
			int[] anticipatorsCounter = new int[config.AnticipationIcons.Length];
			int[] iconsCounter = new int[config.AnticipationIcons.Length];
			bool[] isFinished = new bool[config.AnticipationIcons.Length];

			bool lockReelAccelerationSound = false;

			// Restarts the stop-reel sound each time a reel changes direction, while this sequence
			// is subscribed.
			Action<int> playstop = obj =>
			{
				Evtero.Scene.BaseSoundSceneObject sound = sounds.GetStopReelSound();
				if(sound != null)
				{
					sound.Stop();
					sound.Play();
				}
			};

			List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>
			{
				new FuncAction(() =>
				{
					engine.ReelDirectionChange += playstop;
				}, true)
			};
			Vector2D velocity = new Vector2D(0, config.AnticipatedSpinSpeed);

			for(int i = 0; i < viewReels.Count; i++)
			{
				int closureReel = i;
				// This index is saved so the reel's delay can be replaced later with the
				// anticipation delay.
				int delayPosition = actions.Count;
				actions.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));
				actions.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel]), true));

				int position = actions.Count;
				for(int anticipatorNum = 0; anticipatorNum < config.AnticipationIcons.Length; anticipatorNum++)
				{
					if(isFinished[anticipatorNum])
						continue;

					if(Array.IndexOf(config.AnticipationReels[anticipatorNum], closureReel) != -1)
					{
						iconsCounter[anticipatorNum]++;
						int closureAnticipator = anticipatorNum;

						// This check runs before the current reel is counted. For example, with a
						// minimum of 3 and anticipation reels {0,2,4}, hits on reels 0 and 2 leave
						// the counter at 2, so reel 4's delay is replaced.
						if(anticipatorsCounter[closureAnticipator] >= config.MinIconsForWin[0] - 1)
						{
							actions[delayPosition] = ActionPlans.Delay(config.ContinueDurationAnticipating);
							lockReelAccelerationSound = true;
						}

						// An anticipator also counts as hit when the reel shows any of its
						// additional icons, if such icons exist for that anticipator.
						bool additional = (config.AdditionalAnticipationIcons != null) &&
						                  ((config.AdditionalAnticipationIcons.Count() > anticipatorNum) &&
						                   (viewReels[closureReel].Any(x => config.AdditionalAnticipationIcons[anticipatorNum].Contains(x))));


						if(viewReels[closureReel].Contains(config.AnticipationIcons[anticipatorNum]) || additional)
						{
							anticipatorsCounter[closureAnticipator]++;

							if(anticipatorsCounter[closureAnticipator] == (config.MinIconsForWin[0] - 1))
							{
								List<AbstractIntervalAction> acts = new List<AbstractIntervalAction>()
								{
									ActionPlans.Spin.WaitForStopReel(engine, closureReel),
									ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()),
									new FuncAction
									(
										() =>
										{
											for(int nextReel = closureReel + 1; nextReel < engine.ReelConfig.ReelCount; nextReel++)
											{
												engine.ChangeVelocity(nextReel, velocity, config.AcceleratedDuration);
											}
										}, true
									)
								};
								// The insert goes directly after this reel's stop action. This
								// reel is waited for, then the sound starts, then all reels to its
								// right change to the anticipation velocity.
								actions.Insert(position, new SequenceAction(acts));
							}
							else
							{
								actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
							}

							int activatorIndex = anticipatorNum;
							actions.Add(new FuncAction
							(
								() =>
								{
									anticipatorActivators[activatorIndex].Start(closureReel, closureAnticipator,
										config.AnticipationIcons[closureAnticipator], config.AnticipationIcons[closureAnticipator]);

									BaseSoundSceneObject sound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
									if(sound != null)
									{
										sound.Play();
									}
								}, true
							));
						}
						else
						{
							// Counts the reels still to stop plus the hits so far. With reels
							// {0,2,4}, a minimum of 3 and a miss on reel 0, this gives 3-1+0=2<3,
							// so the anticipator ends here. Because there were no hits yet,
							// nothing needs stopping.
							if(config.AnticipationReels[anticipatorNum].Length - iconsCounter[anticipatorNum] + anticipatorsCounter[closureAnticipator]
								< config.MinIconsForWin[0])
							{
								if(anticipatorsCounter[closureAnticipator] != 0)
								{
									bool isLose = anticipatorsCounter[anticipatorNum] < config.MinIconsForWin[0];
									actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));

									actions.Add(new LazyAction(() =>
									{
										// The flag is set while the plan is still being built, so
										// this lazy action sees its final value. The acceleration
										// sound keeps playing if any reel got the longer
										// anticipation delay.
										if(!lockReelAccelerationSound)
										{
											return ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound());
										}
										return new EmptyAction();
									}));

									int activatorIndex = anticipatorNum;
									actions.Add(new FuncAction(() =>
									{
										for(int reelNum = 0;
											reelNum < config.AnticipationReels[closureAnticipator].Length;
											reelNum++)
										{
											if(isLose)
											{
												anticipatorActivators[activatorIndex].Stop(config.AnticipationReels[closureAnticipator][reelNum],
													closureAnticipator, config.AnticipationIcons[closureAnticipator], closureAnticipator);
											}

											BaseSoundSceneObject sound = sounds.GetAnticipatorSound(reelNum, closureAnticipator);
											if(sound != null)
											{
												sound.Stop();
											}
										}
									}, true));
								}

								isFinished[anticipatorNum] = true;
							}
						}
					}
				}
			}

			// The acceleration sound is always stopped once the last reel has stopped.
			actions.Add(ActionPlans.Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));
			actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));

			actions.Add(new FuncAction(() =>
			{
				engine.ReelDirectionChange -= playstop;
			}, true));
			return new SequenceAction(actions);
		}
	}
}
