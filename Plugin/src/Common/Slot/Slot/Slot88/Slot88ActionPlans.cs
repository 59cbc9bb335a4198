/*
 * Builds one sequence of actions that stops the reels one by one and drives slot anticipation,
 * planned up front from the final reel symbols. The first action subscribes a handler that plays
 * the stop-reel sound on the engine's direction-change event, and the last action removes it.
 * Every reel gets a delay and a stop. On reels listed for an anticipator, the plan may accelerate
 * the remaining reels and start the anticipator's animation and sound. Once anticipation can no
 * longer go on, it restores normal speed and stops them. The counts and flags are read only while
 * building, to choose which actions are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot88
{
    public static class Slot88ActionPlans
    {
        public static class Spin
        {
            public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine,
                                                                      List<List<int>> viewReels,
                                                                      IAnticipationConfig config,
                                                                      ISpinConfig spinConfig,
                                                                      IList<IReelAnimationActivator> anticipatorActivators,
                                                                      IReelSoundModel sounds)
            {
                var newIsDoneAnticipate = new int[config.AnticipationIcons.Length];
                // Per anticipator, the running number of its icons (or icon id 0) seen on its
                // reels so far. This count is compared with MinIconsForWin[0].
                var isStartAnim = new int[config.AnticipationIcons.Length];
                // Set once a listed reel shows no matching icon. From then on no anticipation
                // starts, and every later listed reel adds the stop block.
                var isDoneAnt = false;
                // True once any anticipation has started, so the speed reset is only added after
                // reels were accelerated.
                var isFirstAnimic = false;
                var result = new List<AbstractIntervalAction>();
                var velocity = new Vector2D(0, config.AnticipatedSpinSpeed);

                Action<int> playstop = arg1 =>
                {
                    var stopReelSound = sounds.GetStopReelSound();
                    if (stopReelSound != null)
                    {
                        stopReelSound.Play();
                    }
                };

                result.Add(new FuncAction(() => engine.ReelDirectionChange += playstop));

                for (int i = 0; i < viewReels.Count; i++)
                {
                    #region concrete reel anticipation

                    int closureReel = i;
                    // Position of this reel's delay, so the anticipator check below can swap it
                    // for the anticipation delay.
                    int currentReelIndex = result.Count;

                    result.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));

                    result.Add(new FuncAction((() => engine.Stop(closureReel, viewReels[closureReel]))));

                    // Index just after this reel's stop action. Sequences inserted here run after
                    // that stop and before the next reel's delay.
                    int setAnticipatorReelIndex = result.Count;

                    #region concrete anticipation in the reel

                    for (int anticipatorNum = 0; anticipatorNum < config.AnticipationIcons.Length; anticipatorNum++)
                    {
                        // Only reels listed in this anticipator's AnticipationReels take part in
                        // its anticipation.
                        if (Array.IndexOf(config.AnticipationReels[anticipatorNum], i) != -1)
                        {
                            newIsDoneAnticipate[anticipatorNum]++;
                            int closureAnticipator = anticipatorNum;
                            bool isAnticipationStarted = false;

                            // While an anticipation is running, this reel waits
                            // ContinueDurationAnticipating instead of the normal stop delay.
                            if (isStartAnim[closureAnticipator] >= 1 && !isDoneAnt)
                            {
                                result[currentReelIndex] = ActionPlans.Delay(config.ContinueDurationAnticipating);
                            }
                            // Icon id 0 counts as a match, as does the anticipator's own icon.
                            if (viewReels[i].Contains(config.AnticipationIcons[anticipatorNum]) || viewReels[i].Contains(0))
                            {
                                if (!isDoneAnt)
                                {
                                    isAnticipationStarted = true;
                                    isFirstAnimic = true;

                                    // Adds the matches on this reel: a reel showing the
                                    // anticipator icon, 0 and 5 adds 2.
                                    isStartAnim[closureAnticipator] += viewReels[i].Count((item
                                        => item == config.AnticipationIcons[anticipatorNum] || item == 0));

                                    var actions = new List<AbstractIntervalAction>();
                                    actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                    actions.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                                    actions.Add(new FuncAction(() =>
                                    {
                                        // Only reels after this one change speed. This reel has
                                        // already stopped when the action runs.
                                        for (int iReel = closureReel + 1; iReel < engine.ReelConfig.ReelCount; iReel++)
                                        {
                                            engine.ChangeVelocity(iReel, velocity, config.AcceleratedDuration);
                                        }
                                    }));

                                    // Inserting rather than appending places the acceleration
                                    // straight after this reel's stop action.
                                    result.Insert(setAnticipatorReelIndex, new SequenceAction(actions, true));

                                    var startAnticipatorNum = anticipatorNum;
                                    // Appended at the end of the plan so far, so the anticipator's
                                    // animation and sound start after the inserted acceleration
                                    // sequence.
                                    result.Add(new FuncAction(() =>
                                    {
                                        anticipatorActivators[startAnticipatorNum]
                                            .Start(closureReel, closureAnticipator, -1,
                                                   config.AnticipationIcons[closureAnticipator]);

                                        var anticipatorSound = sounds.GetAnticipatorSound(closureReel,
                                                                                          closureAnticipator);
                                        if (anticipatorSound != null)
                                        {
                                            anticipatorSound.Play();
                                        }
                                    }));

                                }
                            }
                            // A listed reel without a match ends anticipation for good. If reels
                            // had been accelerated, this reel and all after it return to
                            // SpinSpeed.
                            if (!isAnticipationStarted)
                            {
                                if (!isDoneAnt & isFirstAnimic)
                                {
                                    result.Add(new FuncAction(() =>
                                    {
                                        for (int iReel = closureReel; iReel < engine.ReelConfig.ReelCount; iReel++)
                                        {
                                            engine.ChangeVelocity(iReel, new Vector2D(0, spinConfig.SpinSpeed),
                                                                  config.AcceleratedDuration);
                                        }
                                    }));
                                }
                                isDoneAnt = true;
                            }
                            // The stop block is added when the last reel leaves a nonzero count
                            // below MinIconsForWin[0], when reel index 3 leaves the count below
                            // MinIconsForWin[0] minus 4, or whenever anticipation is over. For
                            // example, with MinIconsForWin[0] of 6, a count of 1 at reel index 3
                            // is below 6 - 4 = 2, so the block is added there.
                            if ((viewReels.Count - 1 == i && isStartAnim[closureAnticipator] < config.MinIconsForWin[0] && isStartAnim[closureAnticipator] != 0 || i == Slot88Constants.LAST_POSSIBLE_FOR_WIN_REEL_INDEX && isStartAnim[closureAnticipator] < config.MinIconsForWin[0] - Slot88Constants.MAX_WIN_ICONS_PER_LAST_REEL) | isDoneAnt)
                            {
                                result.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                result.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));

                                var stopAnticipatorNum = anticipatorNum;
                                // Decided now from the planned count and captured by the closure.
                                // Only losing anticipators get their animations stopped, while
                                // their sounds are stopped either way.
                                var isLose = isStartAnim[anticipatorNum] < config.MinIconsForWin[0];
                                result.Add(new FuncAction(() =>
                                {
                                    for (int iAntiReel = 0; iAntiReel < config.AnticipationReels[closureAnticipator].Length; iAntiReel++)
                                    {
                                        int reelIndex = config.AnticipationReels[closureAnticipator][iAntiReel];
                                        if (isLose)
                                        {
                                            anticipatorActivators[stopAnticipatorNum].Stop(reelIndex, closureAnticipator,
                                                                                           -1, closureAnticipator);
                                        }

                                        var antiSound = sounds.GetAnticipatorSound(reelIndex, closureAnticipator);
                                        if (antiSound != null)
                                        {
                                            antiSound.Stop();
                                        }
                                    }
                                }));

                            }
                        }
                    }

                    #endregion
                }

                #endregion

                // Waits for the last reel, then stops every anticipator sound on every listed
                // reel, even if no stop block ran.
                result.Add(ActionPlans.Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));

                result.Add(new FuncAction(() =>
                {
                    for (int i = 0; i < config.AnticipationIcons.Length; i++)
                    {
                        for (int j = 0; j < config.AnticipationReels[i].Length; j++)
                        {
                            var antiSound = sounds.GetAnticipatorSound(config.AnticipationReels[i][j], i);

                            if (antiSound != null)
                            {
                                antiSound.Stop();
                            }
                        }
                    }
                }));


                result.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                // Removing the handler last means direction changes after the plan no longer play
                // the stop-reel sound.
                result.Add(new FuncAction(() => engine.ReelDirectionChange -= playstop));
                return new SequenceAction(result, true);
            }
        }
    }
}
