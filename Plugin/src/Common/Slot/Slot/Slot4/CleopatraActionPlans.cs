/*
 * Builds the sound sequence that accompanies win line animations. The first animation item covers
 * all lines together: it stops the spin sound and plays the win sound for the length of the line
 * blink, or for the cycle animation of the first wild among its icons. Each later item plays one
 * icon's sound. That sound lasts as long as the longest matching icon animation, the wild
 * activator's animation, or a blink-based fallback. The steps run in order as one SequenceAction,
 * or an EmptyAction stands in when nothing was added.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot4
{
    public static class CleopatraActionPlans
    {
        public static AbstractIntervalAction StartLineSound(
            ReelEngine engine,
            AnimationLinesData animationData,
            FastString animation,
            float blinkDuration,
            int blinkIterations,
            IReelSoundModel sounds,
            List<IconDescr> wildIcons,
            IWildEnumerator wildEnumerator,
            List<List<int>> viewReels,
            IReelAnimationActivator wildActivator = null)
        {
            var actions = new List<AbstractIntervalAction>();

            // animationData must hold at least one item, since index 0 is read unconditionally; an
            // empty first batch adds no win sound.
            if (animationData[0].LinesBatch.Count != 0)
            {
                // The blink is built with no target only to read its duration.
                var linesDuration = ActionPlans.Line.Blink(null, blinkDuration, blinkIterations).Duration;
                if (wildActivator != null && animationData[0].Wilds.Count > 0)
                {
                    // Picks the first icon in the batch whose drawable index matches any
                    // configured wild icon.
                    var wildIcon = animationData[0].IconsBatch.FindAll(
                        p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
                    if (wildIcon != null)
                    {
                        linesDuration = wildActivator.AnimationDuration(
                            wildIcon.Reel,
                            wildIcon.Line, 
                            wildIcon.DrawableIndex,
                            WildActivator.CycleAnimation);
                    }
                }

                actions.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
                actions.Add(ActionPlans.Sounds.Play(sounds.GetWinSound()));
                actions.Add(ActionPlans.Delay(linesDuration));
                actions.Add(ActionPlans.Sounds.Stop(sounds.GetWinSound()));
            }

            // Starts at 1 because item 0 was handled above; each later item adds a play, delay and
            // stop step.
            for (var lineId = 1; lineId < animationData.Count; lineId++)
            {
                var duration = 0f;
                var iconId = -1;
                foreach (var iconIndex in animationData[lineId].IconsBatch)
                {
                    if (iconIndex.IsAnimated)
                    {
                        var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true, iconIndex.Reel);
                        AbstractIntervalAction action;
                        // Keeps the longest duration among animated icons that have an action with
                        // the given animation name.
                        if (icon != null && icon.Actions.TryGetValue(animation, out action) && action.Duration > duration)
                        {
                            duration = action.Duration;
                        }

                        if (animationData[lineId].Wilds.Count > 0 && wildActivator != null)
                        {
                            var index = -1;
                            // The loop keeps the last wild found in the batch, so with several
                            // wilds the last one's index is used.
                            foreach (var wildItem in animationData[lineId].IconsBatch.Where(
                                batchIcon => wildIcons.Any(wild => wild.IconIndex == batchIcon.DrawableIndex)))
                            {
                                index = wildItem.DrawableIndex;
                            }
                            if (index != -1)
                            {
                                var wildOnScreenId = wildEnumerator.GetIconIndex(index, iconIndex.Reel, viewReels);
                                // This overwrites the longest-icon duration and is recomputed for
                                // each animated icon, so the last animated icon's reel and line
                                // set the final value.
                                duration = wildActivator.AnimationDuration(
                                    iconIndex.Reel,
                                    iconIndex.Line,
                                    wildOnScreenId,
                                    WildActivator.CycleAnimation);
                            }
                        }

                        if (iconId == -1)
                        {
                            // Takes the first animated icon that is not a wild, or whose drawable
                            // index is 2 even if it is listed as a wild.
                            if (!wildIcons.Any(wildIcon => wildIcon.IconIndex == iconIndex.DrawableIndex) ||
                                iconIndex.DrawableIndex == 2)
                            {
                                iconId = iconIndex.DrawableIndex;
                            }
                        }
                    }

                }

                // If no animated icon qualified, the first icon of the batch supplies the sound.
                if (iconId == -1 && animationData[lineId].IconsBatch.Count > 0)
                {
                    iconId = animationData[lineId].IconsBatch.First().DrawableIndex;
                }

                if (duration == 0f)
                {
                    // Fallback when no animation gave a length, e.g. blinkDuration 0.25 and 3
                    // iterations give 2 × 0.25 × 3 = 1.5.
                    duration = 2 * blinkDuration * blinkIterations;
                }

                var iconSound = engine.IconModel.GetIconSound(iconId);
                actions.Add(ActionPlans.Sounds.Play(iconSound));
                actions.Add(ActionPlans.Delay(duration));
                actions.Add(ActionPlans.Sounds.Stop(iconSound));
            }

            if (actions.Count > 0)
            {
                return new SequenceAction(actions);
            }

            return new EmptyAction();
        }
    }
}
