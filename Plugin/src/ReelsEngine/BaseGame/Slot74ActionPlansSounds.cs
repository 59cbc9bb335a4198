/*
 * Builds the sound sequence that accompanies the line presentation, reading the same animation
 * data and mostly the same duration rules as the line animations. When entry 0 has lines, the
 * spin-start sound is stopped and the win sound plays for the blink duration, or for the wild
 * cycle duration when a wild is present, then stops. Each later entry plays one chosen icon's
 * sound for the line action duration plus its animation or wild duration, then stops it.
 */
using System.Linq;
using System.Collections.Generic;

using ReelsEngine;

using Evtero;
using Evtero.Actions;
using Evtero.Scene;

using Plugin.Common.Slot.Slot.Slot74;

namespace ReelsEngine.BaseGame {
    public static partial class Slot74ActionPlans {
        public static class Sounds {
            /// <summary>
            /// animationData needs at least one entry; if no actions result, an EmptyAction is
            /// returned.
            /// </summary>
            public static AbstractIntervalAction StartLineSound(ReelEngine engine, AnimationLinesData animationData, FastString animation, float blinkDuration, int blinkIterations, IReelSoundModel sounds, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null) {
                var actions = new List<AbstractIntervalAction>();

                if (animationData[0].LinesBatch.Count > 0) {
                    // The blink is built with no renderer and used only for its Duration, the
                    // default length of the win sound.
                    var blink = ActionPlans.Line.Blink(null, blinkDuration, blinkIterations);
                    float totalDurationWildAnimation = blink.Duration;

                    if (wildActivator != null && animationData[0].Wilds.Count > 0) {
                        var firstIcon = animationData[0].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();

                        if (firstIcon != null) {
                            totalDurationWildAnimation = wildActivator.AnimationDuration(firstIcon.Reel, firstIcon.Line, firstIcon.DrawableIndex, WildActivator.CycleAnimation);
                        }
                    }

                    actions.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
                    actions.Add(ActionPlans.Sounds.Play(sounds.GetWinSound()));

                    actions.Add(ActionPlans.Delay(totalDurationWildAnimation));
                    actions.Add(ActionPlans.Sounds.Stop(sounds.GetWinSound()));
                }

                for (int i = 1; i < animationData.Count; i++) {
                    // maxAnimationDuration holds the longest icon animation named by animation,
                    // though a wild duration found later overwrites it; maxIconDrawableIndex picks
                    // the icon whose sound plays.
                    float maxAnimationDuration = 0;
                    int maxIconDrawableIndex = -1;

                    foreach (var iconIndex in animationData[i].IconsBatch) {
                        if (iconIndex.IsAnimated) {
                            var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true, 0);
                            AbstractIntervalAction iconAnimation;

                            if (icon != null && icon.Actions.TryGetValue(animation, out iconAnimation) && iconAnimation.Duration > maxAnimationDuration) {
                                maxAnimationDuration = iconAnimation.Duration;
                            }

                            if (animationData[i].Wilds.Count > 0 && wildActivator != null) {
                                int firstWildIconDrawableIndex = -1;

                                // The loop runs to the end, so the index left is that of the last
                                // wild icon in batch order; GetIconIndex then maps it for the
                                // current icon's reel.
                                foreach (var icon2 in animationData[i].IconsBatch.Where(icon => wildIcons.Any(wild => wild.IconIndex == icon.DrawableIndex))) {
                                    firstWildIconDrawableIndex = icon2.DrawableIndex;
                                }

                                if (firstWildIconDrawableIndex != -1) {
                                    var index = wildEnumerator.GetIconIndex(firstWildIconDrawableIndex, iconIndex.Reel, viewReels);

                                    maxAnimationDuration = wildActivator.AnimationDuration(iconIndex.Reel, iconIndex.Line, index, WildActivator.CycleAnimation);
                                }
                            }

                            // The sound icon is the first animated icon that is neither a wild nor
                            // drawable index 2.
                            if (maxIconDrawableIndex == -1 && !(wildIcons.Any(wildIcon => wildIcon.IconIndex == iconIndex.DrawableIndex) || iconIndex.DrawableIndex == 2)) {
                                maxIconDrawableIndex = iconIndex.DrawableIndex;
                            }
                        }
                    }

                    // With no such icon, the first icon in the batch is used; an empty batch
                    // leaves -1 for GetIconSound.
                    if (maxIconDrawableIndex == -1 && animationData[i].IconsBatch.Count > 0) {
                        maxIconDrawableIndex = animationData[i].IconsBatch.First().DrawableIndex;
                    }

                    var iconSound = engine.IconModel.GetIconSound(maxIconDrawableIndex);

                    actions.Add(ActionPlans.Sounds.Play(iconSound));

                    // The two delays run back to back, so the sound lasts the line action duration
                    // plus maxAnimationDuration before it is stopped.
                    actions.Add(ActionPlans.Delay(Slot74LineAnimationComponent.GetLineActionDuration()));

                    actions.Add(ActionPlans.Delay(maxAnimationDuration));
                    actions.Add(ActionPlans.Sounds.Stop(iconSound));
                }

                if (actions.Count > 0) {
                    return new SequenceAction(actions);
                } else {
                    return new EmptyAction();
                }
            }
        }
    }
}
