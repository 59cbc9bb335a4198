/*
 * Builds the action sequence that stops slot 108 reels one by one and runs anticipation once
 * enough of the first anticipation icon has landed. The main method walks the view reels in order
 * and appends a delay and a stop for each. While a win can still be reached, it calls helpers that
 * add anticipation steps: accelerating later reels, animating the icon where it lands, or ending
 * anticipation. Helpers change the shared actions list in place, so the order of calls sets the
 * order of steps. A reel direction change handler plays the stop sound while the sequence runs.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Components;
using Plugin.Common.Slot.Slot.Slot94;

namespace Plugin.Common.Slot.Slot.Slot108
{
    public static partial class Slot108ActionPlans
    {
        public static class Spin
        {
            /// <summary>
            /// Returns EmptyAction when the first activator is not a composite, when it wraps no
            /// icon activator, or when no anticipation icons are set. Only the first anticipation
            /// icon and index 0 of MinIconsForWin and AnticipationReels are read.
            /// </summary>
            public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, 
                                                                        IAnticipationConfig config, ISpinConfig spinConfig,
                                                                        IList<IReelAnimationActivator> anticipatorActivators,
                                                                        IReelSoundModel sounds)
            {
                var compositeActivator = anticipatorActivators.FirstOrDefault() as CompositeReelAnimationActivator;
                if (compositeActivator == null)
                {
                    return new EmptyAction();
                }

                var iconActivator = compositeActivator.WrapedActivators.OfType<AnticipateIconActivator>().FirstOrDefault();
                if (iconActivator == null || config.AnticipationIcons.Length == 0)
                {
                    return new EmptyAction();
                }

                var anticipatedIcon = config.AnticipationIcons.First();
                var actualAnticipation = 0;
                // actualAnticipation counts reels examined. actualWild counts reels that show the
                // icon, at most one per reel however many rows show it.
                var actualWild = 0;
                var anticipationEnded = false;
                var actions = new List<AbstractIntervalAction>();
                var anticipatedVelocity = new Vector2D(0, config.AnticipatedSpinSpeed);

                // Held in a variable so the same delegate is added in the first action and removed
                // in the last. A separate lambda would not unsubscribe.
                System.Action<int> onReelDirectionChange = obj =>
                {
                    var sound = sounds.GetStopReelSound();
                    if (sound != null)
                    {
                        sound.Stop();
                        sound.Play();
                    }
                };

                actions.Add(new FuncAction(() => engine.ReelDirectionChange += onReelDirectionChange));

                for (int reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
                {
                    // Copied on each pass because all closures share one for-loop variable.
                    // Without the copy, the deferred Stop would read the final index.
                    var closureReel = reelIndex;
                    // Index of this reel's delay, kept so it can be swapped for the anticipating
                    // delay.
                    var stopActionPos = actions.Count;
                    actions.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));
                    actions.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel])));

                    // Position just after this reel's stop action, which is the end of the list at
                    // this point.
                    var acceleratedActionSymbol = actions.Count;
                    if (!anticipationEnded)
                    {
                        ++actualAnticipation;

                        // Tested before this reel's icon is counted. The longer
                        // ContinueDurationAnticipating wait therefore starts with the reel after
                        // the one that reached the threshold.
                        if (actualWild >= config.MinIconsForWin[0] - 1)
                        {
                            actions[stopActionPos] = ActionPlans.Delay(config.ContinueDurationAnticipating);
                        }

                        var hasFoundAnticipatedIcon = viewReels[closureReel].Contains(anticipatedIcon);
                        if (hasFoundAnticipatedIcon)
                        {
                            actualWild++;
                        }

                        // Being one icon short of a win starts anticipation. For example, with min
                        // 3 and icons on reels 0 and 1, it starts at reel 1. Because actualWild
                        // never drops, reels 2, 3 and onward each start it again for the reel
                        // after them.
                        if (actualWild >= config.MinIconsForWin[0] - 1)
                        {
                            // The last reel has no later reel to accelerate, so it only stops
                            // activators and sound once it lands.
                            if (!(closureReel < viewReels.Count - 1))
                            {
                                StartReelAnticipationForLastReel(engine, sounds, actions,
                                                       closureReel, compositeActivator,
                                                       anticipatedIcon);
                            }
                            else
                            {
                                StartReelAnticipation(engine, config, anticipatorActivators, sounds, closureReel,
                                                      compositeActivator, anticipatedIcon, anticipatedVelocity, actions,
                                                      acceleratedActionSymbol);
                            }
                        }

                        // Added after any reel-level steps for this reel, so it runs after them.
                        if (hasFoundAnticipatedIcon)
                        {
                            StartIconAnticipator(engine, viewReels, sounds, actions, closureReel, iconActivator,
                                                 anticipatedIcon);
                        }

                        // Ends anticipation once the reels left plus the icons found can no longer
                        // reach a win. For example, with 5 anticipation reels, min 3 and no icons:
                        // 5-1+0 = 4, then 3, then 2 < 3 at reel 2. Later reels get only a delay
                        // and a stop.
                        if (config.AnticipationReels[0].Length - actualAnticipation + actualWild < config.MinIconsForWin[0])
                        {
                            anticipationEnded = true;

                            StopAnticipation(sounds, actions, closureReel, compositeActivator, anticipatedIcon);
                        }
                    }
                }

                // Waits for the last reel by ReelConfig count, then stops the sound and the
                // non-icon activators for entry ReelCount-1 of AnticipationReels[0]. That array
                // must have at least ReelCount entries. The Stop call passes -1 as its last
                // argument.
                actions.Add(ActionPlans.Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));
                actions.Add(new FuncAction(() =>
                    {
                        var dynamit = sounds.GetAnticipatorSound(config.AnticipationReels[0][engine.ReelConfig.ReelCount - 1], 0);
                        if (dynamit != null)
                        {
                            dynamit.Stop();
                        }
                    
                        var globalAnticipators = compositeActivator.WrapedActivators.Where(compActivator => !(compActivator is AnticipateIconActivator));
                        foreach (var activator in globalAnticipators)
                        {
                            activator.Stop(config.AnticipationReels[0][engine.ReelConfig.ReelCount - 1], 0, anticipatedIcon,
                                            -1);
                        }
                    }));

                // If anticipation lasted to the end and the last reel shows the icon, waits out
                // the icon animation before the sequence finishes.
                if (!anticipationEnded)
                {
                    if (viewReels[viewReels.Count - 1].Contains(anticipatedIcon))
                    {
                        actions.Add(ActionPlans.Delay(iconActivator.AnimationDuration(engine.ReelConfig.ReelCount - 1, 0, anticipatedIcon,
                                                   0)));
                    }
                }

                actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));

                // This is the last step, so the handler is attached only while this sequence runs.
                actions.Add(new FuncAction(() => engine.ReelDirectionChange -= onReelDirectionChange));

                return new SequenceAction(actions);
            }

            /// <summary>
            /// Appended, not inserted. Unlike StopAnticipation, it calls Stop on every wrapped
            /// activator, the icon activator included, once the reel lands.
            /// </summary>
            private static void StartReelAnticipationForLastReel(ReelEngine engine, IReelSoundModel sounds,
                                                                 List<AbstractIntervalAction> actions,
                                                                 int closureReel, CompositeReelAnimationActivator compositeActivator,
                                                                 int anticipatedIcon)
            {
                actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));

                actions.Add(new FuncAction(() =>
                {
                    foreach (var activator in compositeActivator.WrapedActivators)
                    {
                        activator.Stop(closureReel, 0, anticipatedIcon, anticipatedIcon);
                    }

                    var sound = sounds.GetAnticipatorSound(closureReel, 0);
                    if (sound != null)
                    {
                        sound.Stop();
                    }
                }));
            }

            /// <summary>
            /// Inserted at stopActionPos, right after this reel's stop. Once the reel lands, it
            /// stops non-icon anticipation there and starts the first activator on the next reel at
            /// row 0. It then plays the acceleration sound and moves every later reel to the
            /// anticipated velocity over AcceleratedDuration.
            /// </summary>
            private static void StartReelAnticipation(ReelEngine engine, IAnticipationConfig config, IList<IReelAnimationActivator> anticipatorActivators,
                                                      IReelSoundModel sounds,
                                                      int closureReel, CompositeReelAnimationActivator compositeActivator,
                                                      int anticipatedIcon, Vector2D velocity, List<AbstractIntervalAction> actions,
                                                      int stopActionPos)
            {
                var startAnticipatedReel = new List<AbstractIntervalAction>
                    {
                        ActionPlans.Spin.WaitForStopReel(engine, closureReel),
                        new FuncAction(() =>
                        {
                            foreach (var activator in compositeActivator.WrapedActivators.Where(compActivator => !(compActivator is AnticipateIconActivator)))
                            {
                                activator.Stop(closureReel, 0, anticipatedIcon, anticipatedIcon);
                            }

                            var sound = sounds.GetAnticipatorSound(closureReel, 0);
                            if (sound != null)
                            {
                                sound.Stop();
                            }
                        }),
                        new FuncAction(() =>
                            anticipatorActivators[0].Start(closureReel + 1, 0, anticipatedIcon, anticipatedIcon)),
                        ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()),
                        new FuncAction(() =>
                        {
                            for (int i = closureReel + 1; i < engine.ReelConfig.ReelCount; i++)
                            {
                                engine.ChangeVelocity(i, velocity, config.AcceleratedDuration);
                            }
                        })
                    };

                actions.Insert(stopActionPos, new SequenceAction(startAnticipatedReel));
            }

            /// <summary>
            /// After the reel lands, starts the icon animation at the first row showing the icon
            /// and plays that reel's anticipator sound. It is called only when the reel holds the
            /// icon, so IndexOf finds a row.
            /// </summary>
            private static void StartIconAnticipator(ReelEngine engine, List<List<int>> viewReels, IReelSoundModel sounds,
                                                     List<AbstractIntervalAction> actions, int closureReel,
                                                     AnticipateIconActivator iconActivator,
                                                     int anticipatedIcon)
            {
                // This is the end of the list, so the insert below appends.
                var stopAction = actions.Count;

                var startAnticipatedSymbol = new List<AbstractIntervalAction>
                    {
                        ActionPlans.Spin.WaitForStopReel(engine, closureReel),
                        new FuncAction(() =>
                        {
                            if (iconActivator != null)
                            {
                                var reel = viewReels[closureReel];
                                var icon = anticipatedIcon;
                                var row = reel.IndexOf(icon);
                                iconActivator.Start(closureReel, row, icon, icon);
                            }

                            var anticipator = sounds.GetAnticipatorSound(closureReel, 0);
                            if (anticipator != null)
                            {
                                anticipator.Play();
                            }
                        })
                    };

                actions.Insert(stopAction, new SequenceAction(startAnticipatedSymbol));
            }

            /// <summary>
            /// Appended for the reel where anticipation ended. It calls Stop only on the non-icon
            /// activators and stops that reel's anticipator sound.
            /// </summary>
            private static void StopAnticipation(IReelSoundModel sounds, List<AbstractIntervalAction> actions, int closureReel,
                                                 CompositeReelAnimationActivator compositeActivator, int anticipatedIcon)
            {
                actions.Add(new FuncAction(() =>
                {
                    var globalAnticipators = compositeActivator.WrapedActivators.Where(compActivator => !(compActivator is AnticipateIconActivator));
                    foreach (var activator in globalAnticipators)
                    {
                        activator.Stop(closureReel, 0, anticipatedIcon, anticipatedIcon);
                    }

                    var sound = sounds.GetAnticipatorSound(closureReel, 0);
                    if (sound != null)
                    {
                        sound.Stop();
                    }
                }));
            }
        }
    }
}
