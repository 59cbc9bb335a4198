/*
 * Builds the sound sequence that plays alongside win line animation. Entry 0 of the animation data
 * gets the general win sound, held for one line blink or for a wild's cycle animation. Each later
 * entry then plays one icon's sound for as long as its longest animation, or its wild cycle. Every
 * sound is played, held by a delay, then stopped, so the sounds run strictly one after another.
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


namespace Plugin.Common.Slot.Slot.Slot108
{
    public static partial class Slot108ActionPlans
    {
        public static class Sounds
        {
            public static AbstractIntervalAction StartLineSound(ReelEngine engine, 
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
                if (animationData[0].LinesBatch.Count != 0)
                {
                    // Blink gets a null target here only so that its Duration can be read.
                    var sumDur = ActionPlans.Line.Blink(null, blinkDuration, blinkIterations).Duration;

                    if (wildActivator != null && animationData[0].Wilds.Count > 0)
                    {
                        // Finds the first icon in entry 0 whose drawable index is a wild. Its
                        // cycle animation length replaces the blink length.
                        var wildIcon = (animationData[0].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex))).FirstOrDefault();
                        if (wildIcon != null)
                        {
                            sumDur = wildActivator.AnimationDuration(wildIcon.Reel, wildIcon.Line,
                                                                     wildIcon.DrawableIndex,
                                                                     WildActivator.CycleAnimation);
                        }
                    }

                    actions.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
                    actions.Add(ActionPlans.Sounds.Play(sounds.GetWinSound()));
                    actions.Add(ActionPlans.Delay(sumDur));
                    actions.Add(ActionPlans.Sounds.Stop(sounds.GetWinSound()));
                }

                // Starts at 1 because entry 0 was handled above.
                for (int i = 1; i < animationData.Count; i++)
                {
                    var dur = 0f;
                    var iconId = -1;
                    var batch = animationData[i].IconsBatch;
                    foreach (var iconIndex in batch)
                    {
                        if (iconIndex.IsAnimated)
                        {
                            var icon = engine.IconModel.Icon(iconIndex.DrawableIndex, true, iconIndex.Reel);
                            AbstractIntervalAction action;
                            // Keeps the longest run of the named animation among the animated
                            // icons. An icon without that animation adds nothing.
                            if (icon != null && icon.Actions.TryGetValue(animation, out action) && action.Duration > dur)
                            {
                                dur = action.Duration;
                            }

                            // For an entry with wilds, the last wild in the batch wins, because
                            // the loop keeps overwriting wildId. Its on-screen index gives a cycle
                            // duration that sets dur outright, even if shorter, and later icons
                            // can change it again.
                            if (animationData[i].Wilds.Count > 0 && wildActivator != null)
                            {
                                int wildId = -1;
                                foreach (var wildItem in batch.Where(batchIcon => wildIcons.Any(wild => wild.IconIndex == batchIcon.DrawableIndex)))
                                {
                                    wildId = wildItem.DrawableIndex;
                                }

                                if (wildId != -1)
                                {
                                    var wildOnScreenId = wildEnumerator.GetIconIndex(wildId, iconIndex.Reel, viewReels);
                                    dur = wildActivator.AnimationDuration(iconIndex.Reel, iconIndex.Line, wildOnScreenId,
                                                                          WildActivator.CycleAnimation); 
                                }
                            }

                            // The sound comes from the first animated non-wild icon, or else from
                            // the first icon of the batch. An empty batch passes -1 to
                            // GetIconSound.
                            if (iconId == -1 && !wildIcons.Any(wildIcon => wildIcon.IconIndex == iconIndex.DrawableIndex))
                            {
                                iconId = iconIndex.DrawableIndex;
                            }
                        }
                    }

                    if (iconId == -1 && batch.Any())
                    {
                        iconId = batch.First().DrawableIndex;
                    }

                    var sound = engine.IconModel.GetIconSound(iconId);
                    actions.Add(ActionPlans.Sounds.Play(sound));
                    actions.Add(ActionPlans.Delay(dur));
                    actions.Add(ActionPlans.Sounds.Stop(sound));
                }

                // With no lines in entry 0 and no further entries, there are no actions, so an
                // EmptyAction is returned.
                return actions.Count > 0 ? new SequenceAction(actions) : new EmptyAction();
            }
        }
    }
}
