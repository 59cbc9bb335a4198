/*
 * Builds one timed action sequence that plays the winning-line presentation of a Slot74 spin.
 * Entry 0 of the animation data describes the whole win: all of its lines are drawn at once, its
 * wild icons get their cycle animation started, and the renderer blinks. Each later entry i is
 * then shown with line i - 1 of entry 0. For that entry, BuildWildActions first stops the wilds
 * that left since entry i - 1 and starts the ones that arrived. Its icons then get their
 * "repeated" animation, the line is redrawn and blinked, and the icon animations are stopped
 * before the next entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ReelsEngine;

using Evtero;
using Evtero.Actions;
using Evtero.Scene;

using Plugin.Common.Slot.Slot.Slot74;

namespace ReelsEngine.BaseGame {
    public static partial class Slot74ActionPlans {
        public static class Line {
            /// <summary>
            /// The method only assembles actions; the caller runs the returned sequence. The same
            /// blink action instance is reused for every step. animationData must hold at least one
            /// entry, and entry 0's LinesBatch needs at least Count - 1 lines, since entry i is
            /// paired with LinesBatch[i - 1].
            /// </summary>
            public static AbstractIntervalAction StartLineAnimations(Slot74LineAnimationComponent lineAnimationComponent, ReelEngine engine, ReelsEngine.ReelsSceneObjects.IReelsLinesObject renderer, AnimationLinesData animationData, FastString animation, float blinkDuration, int blinkIterations, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null) {
                float totalDurationWildAnimation = 0;
                var blink = ActionPlans.Line.Blink(renderer, blinkDuration, blinkIterations);
                var sequence = new List<AbstractIntervalAction>();

                // With no lines in entry 0 the whole-win step is skipped, but later entries are
                // still shown.
                if (animationData[0].LinesBatch.Count > 0) {
                    sequence.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[0].LinesBatch));

                    if (wildActivator != null && animationData[0].Wilds.Count > 0) {
                        IconIndex firstWildIcon = null;

                        // Only the first wild found in icon order sets the duration used to
                        // stretch the blink.
                        foreach (var icon in animationData[0].IconsBatch) {
                            if (wildIcons.Any(p => p.IconIndex == icon.DrawableIndex)) {
                                firstWildIcon = icon;
                                break;
                            }
                        }

                        if (firstWildIcon != null) {
                            totalDurationWildAnimation = wildActivator.AnimationDuration(firstWildIcon.Reel, firstWildIcon.Line, firstWildIcon.DrawableIndex, WildActivator.CycleAnimation);
                        }

                        // The wild positions are read inside a FuncAction, so the wild animations
                        // start when the sequence reaches this step, after the lines are added.
                        sequence.Add(new FuncAction(delegate() {
                            for (int i = 0; i < animationData[0].Wilds.Count; i++) {
                                var wild = animationData[0].Wilds[i];

                                foreach (var icon in animationData[0].IconsBatch.FindAll(p => p.Reel == wild)) {
                                    int viewReelCount = viewReels[icon.Reel].Count;
                                    int wildCount = viewReels[icon.Reel].GetRange(icon.Line, viewReelCount - icon.Line).TakeWhile(p => p == icon.DrawableIndex).ToList().Count;

                                    int wildPosition = wildEnumerator.GetIconPosition(icon.Line, wildCount);
                                    int wildIndex = wildEnumerator.GetIconIndex(icon.DrawableIndex, icon.Reel, viewReels);

                                    wildActivator.Start(icon.Reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
                                }
                            }

                        }, true));
                    }

                    // A positive wild duration wraps the blink in a TimedAction of that length, so
                    // the step lasts as long as the wild cycle animation; otherwise the blink
                    // keeps its own duration.
                    sequence.Add(totalDurationWildAnimation > 0 ? new TimedAction(blink, totalDurationWildAnimation) : blink);
                }

                for (int i = 1; i < animationData.Count; i++) {
                    // The duration is reset for each entry, and each icon below can overwrite it,
                    // so the last assignment in the loop decides the blink length.
                    totalDurationWildAnimation = 0;
                    // Wild changes against the previous entry are added before any icon actions,
                    // so departing wilds stop before this entry's icons start.
                    BuildWildActions(sequence, animationData, wildIcons, wildEnumerator, viewReels, i, wildActivator);

                    foreach (var iconIndex in animationData[i].IconsBatch) {
                        if (iconIndex.IsAnimated) {
                            var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true, 0);
                            AbstractIntervalAction iconAnimation;

                            if (icon != null && icon.Actions.TryGetValue(animation, out iconAnimation) && iconAnimation.Duration > totalDurationWildAnimation) {
                                totalDurationWildAnimation = iconAnimation.Duration;
                            }

                            if (animationData[i].Wilds.Count > 0 && wildActivator != null) {
                                IconIndex firstWildIcon = animationData[i].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();

                                if (firstWildIcon != null) {
                                    totalDurationWildAnimation = wildActivator.AnimationDuration(iconIndex.Reel, firstWildIcon.Line, firstWildIcon.DrawableIndex, WildActivator.CycleAnimation);
                                }
                            }

                            // Animated icons always get the "repeated" animation, whatever
                            // animation name was used above to read durations.
                            sequence.Add(ActionPlans.Line.StartAnimationOnIcon(engine, iconIndex.Reel, iconIndex.Line, FastString.Make("repeated")));
                        } else if (wildActivator != null) {
                            totalDurationWildAnimation = wildActivator.AnimationDuration(iconIndex.Reel, iconIndex.Line, iconIndex.DrawableIndex, WildActivator.CycleAnimation);
                        }
                    }

                    // Lines from the previous step are cleared before entry i's own line is drawn
                    // from LinesBatch[i - 1] of entry 0.
                    sequence.Add(ActionPlans.Line.ClearLines(renderer));
                    sequence.Add(lineAnimationComponent.CreateLineAnimation(animationData[i].IconsBatch, animationData[0].LinesBatch[i - 1]));
                    sequence.Add(totalDurationWildAnimation > 0 ? new TimedAction(blink, totalDurationWildAnimation) : blink);

                    // Every icon of the entry is stopped, animated or not, so none keeps repeating
                    // into the next entry.
                    foreach (var iconIndex in animationData[i].IconsBatch) {
                        sequence.Add(ActionPlans.Line.StopAnimationOnIcon(engine, iconIndex.Reel, iconIndex.Line, "repeated"));
                    }
                }

                // A single entry whose LinesBatch is empty produces no actions and so an
                // EmptyAction.
                if (sequence.Count > 0) {
                    return new SequenceAction(sequence);
                } else {
                    return new EmptyAction();
                }
            }

            /// <summary>
            /// Adds stop actions for wild icons that are in entry animationDataIndex - 1 but not in
            /// animationDataIndex, then start actions for wilds that are only in
            /// animationDataIndex. Wilds shared by both entries get no action. animationDataIndex
            /// must be at least 1, and nothing is added when wildActivator is null.
            /// </summary>
            private static void BuildWildActions(List<AbstractIntervalAction> actions, AnimationLinesData animationData, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, int animationDataIndex, IReelAnimationActivator wildActivator = null) {
                var firstIconsBatch = new HashSet<IconIndex>(animationData[animationDataIndex - 1].IconsBatch);
                var lastIconsBatch = new HashSet<IconIndex>(animationData[animationDataIndex].IconsBatch);

                firstIconsBatch.ExceptWith(lastIconsBatch);
                // Both sets lose the icons the two entries share.
                lastIconsBatch.ExceptWith(animationData[animationDataIndex - 1].IconsBatch);

                foreach (IconIndex wild in firstIconsBatch) {
                    int iconIndex = wild.DrawableIndex;

                    if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null) {
                        int reel = wild.Reel;
                        int line = wild.Line;
                        int viewReelCount = viewReels[reel].Count;
                        int wildCount = viewReels[reel].GetRange(line, viewReelCount - line).TakeWhile(p => p == wild.DrawableIndex).Count();

                        int wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                        int wildPosition = wildEnumerator.GetIconPosition(line, wildCount);

                        int lineIndex = (line > 0 ? line - 1 : line);
                        int iconAbove = (line != lineIndex ? viewReels[reel][lineIndex] : -1);

                        if (iconAbove == wild.DrawableIndex) {
                            for (int i = line; i >= 0; i--) {
                                if (viewReels[reel][i] == wild.DrawableIndex) {
                                    wildPosition = wildEnumerator.GetIconPosition(i, wildCount);
                                }
                            }
                        }

                        // reel, wildPosition and wildIndex are declared inside the loop body, so
                        // each delegate keeps the values of its own wild.
                        actions.Add(new FuncAction(delegate() {
                            wildActivator.Stop(reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
                        }, true));
                    }
                }

                foreach (IconIndex wild in lastIconsBatch) {
                    int iconIndex = wild.DrawableIndex;

                    if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null) {
                        int reel = wild.Reel;
                        int line = wild.Line;
                        int viewReelCount = viewReels[reel].Count;
                        int wildDrawableIndex = wild.DrawableIndex;
                        int wildCount = viewReels[reel].GetRange(line, viewReelCount - line).TakeWhile(p => p == wildDrawableIndex).Count();

                        int wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                        int wildPosition = wildEnumerator.GetIconPosition(line, wildCount);

                        int lineIndex = (line > 0 ? line - 1 : line);
                        int iconAbove = (line != lineIndex ? viewReels[reel][lineIndex] : -1);

                        if (iconAbove == wild.DrawableIndex) {
                            for (int i = line; i >= 0; i--) {
                                if (viewReels[reel][i] == wild.DrawableIndex) {
                                    wildPosition = wildEnumerator.GetIconPosition(i, wildCount);
                                }
                            }
                        }

                        // These start actions follow all the stop actions added by the loop above.
                        actions.Add(new FuncAction(delegate() {
                            wildActivator.Start(reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
                        }, false));
                    }
                }
            }
        }
    }
}
