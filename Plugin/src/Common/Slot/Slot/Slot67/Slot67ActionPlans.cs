/*
 * Builds the timed action trees that start and stop this slot's reels, and reacts to reel-engine
 * events while they run. Each reel becomes a delayed discrete action whose value change calls a
 * start or stop callback. Consecutive listed super-symbol (or symbol) reels are merged into one
 * parallel group. Engine events drive completion: ReelAccelerated ends the start wait and
 * SlotsStoped skips the stop wait. Each handler detaches itself, so a finished plan stops reacting
 * to later spins.
 */
using System.Collections.Generic;
using Evtero.Actions;
using System.Linq;
using Evtero.States;
using Evtero;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Slot.Slot67
{
    public static class Slot67ActionPlans
    {
        public static class Spin
        {
            /// <summary>
            /// Ordinary reels each wait their own delay, while a run of adjacent super-symbol reels
            /// fires together. Example: 4 reels, superSymbolReels {1,2}, delay 100 gives [reel 0
            /// after 100, parallel(reel 1 after 0, reel 2 after 100), reel 3 after 100].
            /// </summary>
            private static AbstractIntervalAction ReelsAction(int reelsCount, int reelsDelay, int[] superSymbolReels, System.Action<int> reelsNumberChange)
            {
                List<AbstractIntervalAction> reelsActions = new List<AbstractIntervalAction>();
                List<AbstractIntervalAction> reelPack = new List<AbstractIntervalAction>(superSymbolReels.Length);
                for (int i = 0; i < reelsCount; i++)
                {
                    if (superSymbolReels.Contains(i))
                    {
                        if (superSymbolReels.Contains(i + 1))
                        {
                            // Inner reels of a run get zero delay, so only the run's last reel
                            // carries the stagger.
                            reelPack.Add(SingleReelAction(i, 0, reelsNumberChange));
                        }
                        else
                        {
                            reelPack.Add(SingleReelAction(i, reelsDelay, reelsNumberChange));
                            reelsActions.Add(new ParallelAction(reelPack));
                            // Reset so the next run of super-symbol reels starts a fresh group.
                            reelPack.Clear();
                        }
                    }
                    else
                    {
                        reelsActions.Add(SingleReelAction(i, reelsDelay, reelsNumberChange));
                    }
                }

                return new SequenceAction(reelsActions);
            }
            /// <summary>
            /// The start or stop callback is attached to ValueChange, so it runs when the discrete
            /// action reports a value rather than when the plan is built.
            /// </summary>
            private static AbstractIntervalAction SingleReelAction(int reel, int delay, System.Action<int> reelsNumberChange)
            {
                DiscreteAction<int> result = new DiscreteAction<int>()
                    .WithParameters(delay, reel);
                result.ValueChange += reelsNumberChange;
                return result;
            }
            private static AbstractIntervalAction WaitForAccelerateReels(ReelEngine engine, int delay, Vector2D velocity, int accelerationTime, int[] superSymbolReels)
            {
                // Starts are staggered with the same grouping as the stop plans, and each reel's
                // callback calls engine.Start with the shared velocity and acceleration time.
                AbstractIntervalAction accelerateReels = ReelsAction(engine.ReelConfig.ReelCount, delay, superSymbolReels, (reel => engine.Start(reel, velocity, accelerationTime)));

                AbstractIntervalAction wait = new EmptyAction { Duration = float.NegativeInfinity };
                // One bit per reel, e.g. 5 reels gives 0b11111 (31). Each ReelAccelerated clears
                // its reel's bit, and a repeated report for the same reel changes nothing.
                int reelAccelerateMask = (1 << engine.ReelConfig.ReelCount) - 1;

                // Declared null first so the lambda can refer to itself when unsubscribing.
                System.Action<int> onReelAccelerated = null;
                onReelAccelerated = reel =>
                {
                    reelAccelerateMask &= ~(1 << reel);
                    if (reelAccelerateMask == 0)
                    {
                        // The wait ends only after every reel has accelerated. The handler then
                        // removes itself so later spins do not touch this mask.
                        wait.End();
                        engine.ReelAccelerated -= onReelAccelerated;
                    }
                };
                engine.ReelAccelerated += onReelAccelerated;

                // Pairing the open-ended wait with the staggered starts ties the end of the start
                // phase to the last acceleration event.
                return new ParallelAction(wait, accelerateReels);
            }
            public static AbstractIntervalAction SpinStart(ReelEngine engine, int delay, Vector2D velocity, int accelerationTime, int[] superSymbolReels)
            {
                return WaitForAccelerateReels(engine, delay, velocity, accelerationTime, superSymbolReels);
            }
            public static AbstractIntervalAction RegularSpinStop(ReelEngine engine, int delay, int[] superSymbolReels, List<List<int>> viewReels, IAnticipationConfig config, IReelSoundModel sounds, int bonusIconId)
            {
                // For each reel, the row of the bonus icon, or -1 when the reel doesn't show it.
                // ShowBlink reads this to decide which stopped reels animate their bonus icon.
                List<int> bonusIcons = viewReels.Select(t => t.IndexOf(bonusIconId)).ToList();

                // Issues the grouped, staggered stops, each with its target symbols from
                // viewReels, then waits for the whole slot to stop.
                return new SequenceAction(new List<AbstractIntervalAction>
                {
                    ReelsAction(engine.ReelConfig.ReelCount, delay, superSymbolReels, reel => engine.Stop(reel, viewReels[reel])),
                    WaitForSlotStop(engine, bonusIcons, bonusIconId, config, sounds)
                }, true);
            }

            /// <summary>
            /// bonusIconsCount counts reels containing the bonus icon up to and including the reel
            /// being processed, so the choice to anticipate before reel i already includes reel i.
            /// Example: with MinIconsForWin[0] = 3 and bonus on reels 0, 1 and 2, the count reaches
            /// 3 at i = 2. Sound, speed-up and delay steps are then placed before stopping reel 2
            /// and before every later non-symbol reel.
            /// </summary>
            public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds, int bonusIconId)
            {
                List<int> bonusIcons = viewReels.Select(t => t.IndexOf(bonusIconId)).ToList();
                int bonusIconsCount = 0;

                int[] symbolReels = spinConfig.SymbolReels;
                Vector2D velocity = new Vector2D(0, config.AnticipatedSpinSpeed);

                System.Action<int> stopReel = reel => engine.Stop(reel, viewReels[reel]);

                System.Action onSlotStoped = null;
                // Runs after the plan is built, so it sees the count over all reels. It stops the
                // acceleration sound when that count is at least MinIconsForWin[0] - 1.
                onSlotStoped = () =>
                    {
                        engine.SlotsStoped -= onSlotStoped;

                        if (bonusIconsCount >= config.MinIconsForWin[0] - 1)
                        {
                            ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound());
                        }
                    };
                engine.SlotsStoped += onSlotStoped;

                List<AbstractIntervalAction> allActions = new List<AbstractIntervalAction>();
                List<AbstractIntervalAction> actionsSet = new List<AbstractIntervalAction>(symbolReels.Length);

                for (int i = 0; i < engine.ReelConfig.ReelCount; i++)
                {
                    if (viewReels[i].Contains(bonusIconId))
                    {
                        bonusIconsCount++;
                    }

                    // Symbol reels are grouped as in ReelsAction, using SpinStopDelay, and never
                    // receive anticipation steps.
                    if (symbolReels.Contains(i))
                    {
                        if (symbolReels.Contains(i + 1))
                        {
                            actionsSet.Add(SingleReelAction(i, 0, stopReel));
                        }
                        else
                        {
                            actionsSet.Add(SingleReelAction(i, spinConfig.SpinStopDelay, stopReel));
                            allActions.Add(new ParallelAction(actionsSet));
                            actionsSet.Clear();
                        }
                    }
                    else
                    {
                        if (bonusIconsCount > config.MinIconsForWin[0] - 1)
                        {
                            // Copies the loop index because the lambda below runs later, after i
                            // has moved on.
                            int reelIndex = i;
                            List<AbstractIntervalAction> _actionsSet = new List<AbstractIntervalAction>();
                            _actionsSet.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                            _actionsSet.Add(new FuncAction(() =>
                            {
                                // Speeds up this reel and every later reel over
                                // AcceleratedDuration. The following delay holds back the stop of
                                // this reel.
                                for (int j = reelIndex; j < engine.ReelConfig.ReelCount; j++)
                                {
                                    engine.ChangeVelocity(j, velocity, config.AcceleratedDuration);
                                }
                            }, true));
                            _actionsSet.Add(ActionPlans.Delay(config.ContinueDurationAnticipating));
                            allActions.Add(new SequenceAction(_actionsSet, true));
                        }
                        allActions.Add(SingleReelAction(i, spinConfig.SpinStopDelay, stopReel));
                    }
                }

                // Stops the acceleration sound once all reel stops have been issued, whether or
                // not anticipation played.
                allActions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));

                allActions.Add(WaitForSlotStop(engine, bonusIcons, bonusIconId, config, sounds));



                return new SequenceAction(allActions);
            }

            /// <summary>
            /// Returns a wait that lasts until the engine reports SlotsStoped. While it runs, every
            /// reel direction change restarts the stop-reel sound, and each reel stop may post
            /// "twink" to the bonus icon and play its anticipator sound.
            /// </summary>
            public static AbstractIntervalAction WaitForSlotStop(ReelEngine engine, List<int> bonusIcons, int bonusIconId, IAnticipationConfig config, IReelSoundModel sounds)
            {
                WaitAction wait = new WaitAction();
                System.Action<int> playStopReelSound = (int obj) =>
                    {
                        BaseSoundSceneObject sound = sounds.GetStopReelSound();
                        if (sound == null)
                        {
                            return;
                        }
                        // Stopping first makes a sound still playing from the previous reel start
                        // over.
                        sound.Stop();
                        sound.Play();
                    };

                System.Action<int> onReelStopped = (reel) =>
                    {
                        ChangeBonusIconState(engine, ShowBlink(bonusIcons, reel, bonusIconId, config), bonusIconId, reel, "twink", sounds);
                    };

                System.Action onSlotStoped = null;
                onSlotStoped = () =>
                {
                    // Skip releases the wait, and all three handlers are removed so they don't
                    // fire on the next spin.
                    wait.Skip = true;
                    engine.ReelDirectionChange -= playStopReelSound;
                    engine.ReelStoped -= onReelStopped;
                    engine.SlotsStoped -= onSlotStoped;
                };
                engine.ReelDirectionChange += playStopReelSound;
                engine.ReelStoped += onReelStopped;

                engine.SlotsStoped += onSlotStoped;
                return wait;
            }

            /// <summary>
            /// Returns false when the stopped reel lacks the bonus icon. Otherwise it takes L, the
            /// length of this icon's AnticipationReels entry, and adds L - (counterReel + 1) to the
            /// number of reels 0..counterReel showing the icon. The sum is compared with
            /// MinIconsForWin[0].
            /// </summary>
            private static bool ShowBlink(List<int> bonusIcons, int reel, int bonusIconId, IAnticipationConfig config)
            {
                if (bonusIcons[reel] < 0)
                {
                    return false;
                }
                int anticipationIndex = System.Array.IndexOf(config.AnticipationIcons, bonusIconId);
                int counterReel = reel;
                // Example: L = 5 and reel = 2 give counterReel = 3. With the icon on reels 0 and 2
                // only, the total is 5 - 4 + 2 = 3, which passes when MinIconsForWin[0] is 3. Reel
                // 0 and reels from L - 1 onward keep their own index.
                if (reel > 0 && reel < config.AnticipationReels[anticipationIndex].Length - 1)
                {
                    counterReel = config.AnticipationReels[anticipationIndex].Length - 2;
                }
                int currentBonusIcons = config.AnticipationReels[anticipationIndex].Length - (counterReel + 1) + bonusIcons.Take(counterReel + 1).Count(p => p >= 0);
                return currentBonusIcons >= config.MinIconsForWin[0];
            }

            private static void ChangeBonusIconState(ReelEngine engine, bool hasIconOnReel, int bonusIconId, int reel, string state, IReelSoundModel sounds = null)
            {
                if (!hasIconOnReel)
                {
                    return;
                }

                // Drives the icon through the first component of its icon model. If that component
                // is not a SceneObject, only the state event is skipped and the sound still plays.
                var icon = (engine.IconModel.Icon(bonusIconId).Components.All[0] as SceneObject);
                if (icon != null)
                {
                    BrivaRix.Common.Utils.SceneObjectExtensions.PostStateMachineEvent(icon, state);
                }
                if (sounds != null)
                {
                    PlayAnticipatorSound(bonusIconId, reel, sounds);
                }
            }

            private static void PlayAnticipatorSound(int bonusIconId, int reel, IReelSoundModel sounds)
            {
                BaseSoundSceneObject animatorSound = sounds.GetAnticipatorSound(reel, bonusIconId);
                if (animatorSound != null)
                {
                    animatorSound.Play();
                }
            }
        }
    }
}
