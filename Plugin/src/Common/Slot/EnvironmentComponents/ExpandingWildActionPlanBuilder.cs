/*
 * Builds the action sequences that show winning lines on a reel machine whose wild icons play a
 * cycling animation. The three sequence overrides all start every wild action at once, run the
 * line animation built by StartLineAnimations, and end by running every wild stop action at once.
 * They differ in how sounds are handled and whether the line animation repeats.
 * StartLineAnimations turns AnimationLinesData into one sequence, one batch after another. It uses
 * viewReels, one list of drawable indexes per reel with one entry per row, to find where each wild
 * starts and how many rows it covers, and passes these to the wild enumerator and activator.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;


namespace Plugin.Common.Slot.EnvironmentComponents
{
    internal class ExpandingWildActionPlanBuilder : BaseActionPlanBuilder
    {
        public ExpandingWildActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator) :
            base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        /// <summary>
        /// A reel counts when at least one win line has an icon on it. Each icon index is reduced
        /// modulo reelCount to a reel number, so with 5 reels the indexes 2, 7 and 12 all fall on
        /// reel 2.
        /// </summary>
        protected override bool ContainsReel(List<ReelsEngine.BaseGame.ReelNetAPI.Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
        {
            return winLines
                .Any(
                    line =>
                        line.IconsIndexes.Select(idx => idx%reelCount).Any(reelIndex => reelIndex == reel)
                    );
        }

        /// <summary>
        /// The win sound starts after the wilds start and stops after they stop, so it plays
        /// through the whole line animation.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            return new List<AbstractIntervalAction>
            {
                new ParallelAction(startWilds),
                Sounds.Play(sounds.GetWinSound()),
                StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
                new ParallelAction(stopWilds),
                Sounds.Stop(sounds.GetWinSound()),
            };
        }

        /// <summary>
        /// The start-spin sound is stopped first. The line animation and the per-line sound then
        /// run side by side with the same blink duration and iteration count.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeCustomSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            actions.Add(Sounds.Stop(sounds.GetStartSpinSound()));
            actions.Add(new ParallelAction(startWilds));
            actions.Add(new ParallelAction(
                StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
                Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
            actions.Add(new ParallelAction(stopWilds));
            return actions;
        }

        /// <summary>
        /// Only the line animation is wrapped in a RepeatAction. It gets config.BlinkIterations,
        /// while the line sound gets the blinkIterations argument, so the two counts can differ.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            actions.Add(new ParallelAction(startWilds));
            actions.Add(new ParallelAction(
                new RepeatAction(StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator)),
                Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
            actions.Add(new ParallelAction(stopWilds));
            return actions;
        }

        /// <summary>
        /// Batch 0 is handled apart from the rest: it only draws its lines, starts its wilds and
        /// blinks. Every later batch is compared with the one before it. The result is an
        /// EmptyAction when no step was collected.
        /// </summary>
        protected virtual AbstractIntervalAction StartLineAnimations(ReelEngine engine, IReelsLinesObject renderer, AnimationLinesData animationData, FastString animation, float blinkDuration, int blinkIterations, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
        {
            // When this is positive, the blink is wrapped in a TimedAction of this length. It is
            // reset to 0 for each later batch.
            float duration = 0;
            // One blink action is built and reused for every batch.
            AbstractIntervalAction blinkAction = Line.Blink(renderer, blinkDuration, blinkIterations);
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            // Batch 0 is read without a count check, so the data must hold at least one batch.
            if (animationData[0].LinesBatch.Count > 0)
            {
                actions.Add(Line.AddLinesToDraw(renderer, animationData[0].LinesBatch));
                if (wildActivator != null && animationData[0].Wilds.Count > 0)
                {
                    IconIndex icon = null;
                    // The first wild icon in the batch supplies the cycle animation length that
                    // times the first blink. If no wild is found, the blink keeps its own length.
                    foreach (IconIndex _icon in animationData[0].IconsBatch)
                    {
                        if (wildIcons.Any(p => p.IconIndex == _icon.DrawableIndex))
                        {
                            icon = _icon;
                            break;
                        }
                    }
                    if (icon != null)
                    {
                        duration = wildActivator.AnimationDuration(icon.Reel, icon.Line, icon.DrawableIndex, WildActivator.CycleAnimation);
                    }
                    // The starts are wrapped in a FuncAction, so they happen when the sequence
                    // reaches this step rather than while the plan is being built.
                    actions.Add(new FuncAction(() =>
                    {
                        // Each reel listed in Wilds starts a cycle animation for every icon of the
                        // batch on that reel.
                        for (int i = 0; i < animationData[0].Wilds.Count; i++)
                        {
                            int wild = animationData[0].Wilds[i];
                            foreach (var ic in animationData[0].IconsBatch.FindAll(p => p.Reel == wild))
                            {
                                // The view column is chosen by the icon's Reel, and the run length
                                // is the count of rows from that row down showing the same drawable.
                                int yOffset = viewReels[ic.Reel].Count;
                                var iconIndexes = viewReels[ic.Reel].GetRange(ic.Line, yOffset - ic.Line).TakeWhile(p => p == ic.DrawableIndex).ToList();
                                int wildPosition = wildEnumerator.GetIconPosition(ic.Line, iconIndexes.Count());
                                int wildIndex = wildEnumerator.GetIconIndex(ic.DrawableIndex, ic.Reel, viewReels);
                                wildActivator.Start(ic.Reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
                            }
                        }
                    }, true));
                }
                actions.Add(duration > 0
                    ? new TimedAction(blinkAction, duration)
                    : blinkAction);
            }

            // Wilds present in both this batch and the previous one keep animating without being
            // stopped and restarted.
            for (int rep = 1; rep < animationData.Count; rep++)
            {
                duration = 0;
                // toRemove starts as the previous batch and toAdd as the current one.
                var toRemove = new HashSet<IconIndex>(animationData[rep - 1].IconsBatch);
                var toAdd = new HashSet<IconIndex>(animationData[rep].IconsBatch);
                // Both sets lose the icons the two batches share.
                toRemove.ExceptWith(toAdd);
                toAdd.ExceptWith(animationData[rep - 1].IconsBatch);
                // An icon leaving the batch gets a stop only when it is a wild and an activator
                // exists.
                foreach (IconIndex wild in toRemove)
                {
                    int iconIndex = wild.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null)
                    {
                        int reel = wild.Reel;
                        int line = wild.Line;
                        int yOffset = viewReels[reel].Count;
                        int wildDrawableIndex = wild.DrawableIndex;
                        // This counts the rows from the icon's line downward that show the same
                        // drawable.
                        int count = viewReels[reel].GetRange(line, yOffset - line).TakeWhile(p => p == wildDrawableIndex).Count();
                        int wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                        int wildPosition = wildEnumerator.GetIconPosition(line, count);
                        int winColumnFirstDisplayIconIndex = line > 0 ? line - 1 : line;
                        int win = line != winColumnFirstDisplayIconIndex ? viewReels[reel][winColumnFirstDisplayIconIndex] : -1;
                        if (win == wild.DrawableIndex)
                        {
                            for (int i = line; i >= 0; --i)
                            {
                                if (viewReels[reel][i] == wild.DrawableIndex)
                                {
                                    wildPosition = wildEnumerator.GetIconPosition(i, count);
                                }
                            }
                        }
                        // The closure captures this icon's reel, position and index, so each stop
                        // targets its own wild.
                        actions.Add(new FuncAction(() => wildActivator.Stop(reel, wildPosition, wildIndex, WildActivator.CycleAnimation), true));
                    }
                }
                // Wilds that enter in this batch use the same position rules as the removal loop,
                // but start their cycle animation. The FuncAction is given false here where the
                // stops and the batch 0 starts pass true.
                foreach (IconIndex wild in toAdd)
                {
                    int iconIndex = wild.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null)
                    {
                        int reel = wild.Reel;
                        int line = wild.Line;
                        int yOffset = viewReels[reel].Count;
                        int wildDrawableIndex = wild.DrawableIndex;
                        int count = viewReels[reel].GetRange(line, yOffset - line).TakeWhile(p => p == wildDrawableIndex).Count();
                        int wildIndex = wildEnumerator.GetIconIndex(wild.DrawableIndex, reel, viewReels);
                        int wildPosition = wildEnumerator.GetIconPosition(line, count);
                        int winColumnFirstDisplayIconIndex = line > 0 ? line - 1 : line;
                        int win = line != winColumnFirstDisplayIconIndex ? viewReels[reel][winColumnFirstDisplayIconIndex] : -1;
                        if (win == wild.DrawableIndex)
                        {
                            for (int i = line; i >= 0; --i)
                            {
                                if (viewReels[reel][i] == wild.DrawableIndex)
                                {
                                    wildPosition = wildEnumerator.GetIconPosition(i, count);
                                }
                            }
                        }
                        actions.Add(new FuncAction(() => wildActivator.Start(reel, wildPosition, wildIndex, WildActivator.CycleAnimation), false));
                    }
                }
                // Every assignment here overwrites duration, so the last icon that sets it decides
                // the blink length. For an animated icon, the longest own animation applies unless
                // the batch has a wild, in which case the wild cycle length replaces it. A
                // non-animated icon takes the activator length directly.
                for (int l = 0; l < animationData[rep].IconsBatch.Count; l++)
                {
                    IconIndex ic = animationData[rep].IconsBatch[l];
                    if (ic.IsAnimated)
                    {
                        SceneObject icon = engine.IconModel.Icon(ic.DrawableIndex);
                        AbstractIntervalAction action;
                        // The icon's own action is looked up under the animation name given to
                        // this method.
                        if (icon != null && icon.Actions.TryGetValue(animation, out action) && action.Duration > duration)
                        {
                            duration = action.Duration;
                        }
                        if (animationData[rep].Wilds.Count > 0 && wildActivator != null)
                        {
                            // The first wild of the batch is used, but with the reel of the
                            // current icon.
                            IconIndex iconIndex = animationData[rep].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
                            if (iconIndex != null)
                            {
                                duration = wildActivator.AnimationDuration(ic.Reel, iconIndex.Line, iconIndex.DrawableIndex, WildActivator.CycleAnimation);
                            }
                        }
                        // Animated icons play the "repeated" animation, not the animation name
                        // passed in.
                        actions.Add(Line.StartAnimationOnIcon(engine, ic.Reel, ic.Line, FastString.Make("repeated")));
                    }
                    else if (wildActivator != null)
                    {
                        duration = wildActivator.AnimationDuration(ic.Reel, ic.Line, ic.DrawableIndex, WildActivator.CycleAnimation);
                    }
                }
                // The lines are drawn after the icon animations start, then the blink runs.
                actions.Add(Line.AddLinesToDraw(renderer, animationData[rep].LinesBatch));
                actions.Add(duration > 0
                    ? new TimedAction(blinkAction, duration)
                    : blinkAction);

                // Every icon of the batch gets a stop, including icons that never started
                // "repeated". The lines are then cleared, so the next batch draws onto an empty
                // renderer.
                foreach (IconIndex ic in animationData[rep].IconsBatch)
                {
                    actions.Add(Line.StopAnimationOnIcon(engine, ic.Reel, ic.Line, "repeated"));
                }
                actions.Add(Line.ClearLines(renderer));
            }

            if (actions.Count > 0)
            {
                return new SequenceAction(actions);
            }

            return new EmptyAction();
        }
    }
}
