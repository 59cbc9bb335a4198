/*
 * Builds the timed action sequences that show winning lines and wild symbols for this slot.
 * BuildRegularLineAnimation and BuildWildAnimations scan the visible reels for wild icons on reels
 * touched by a win. They queue start and stop wild actions and fill AnimationLinesData items.
 * StartLineAnimations then turns those items into one sequence that draws and blinks each item's
 * lines, starting and stopping wild cycle animations as the items change. WildEnumerator is cast
 * to Slot76WildEnumerator throughout, and the wild scans may overwrite entries of the caller's
 * viewReels that later steps read.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot76
{
    internal class Slot76ActionPlanBuilder : BaseActionPlanBuilder
    {
        #region Constructors

        public Slot76ActionPlanBuilder(
            ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
            FastString animationName, IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator) :
            base(
                engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
                wildIcons, wildEnumerator)
        {
        }

        #endregion

        #region BaseActionPlanBuilder

        /// <summary>
        /// Returns the sequence for regular line wins. The first data item holds every win line
        /// except LineIndex 0, plus all found wild icons. One item follows per such win line: it is
        /// built with the wild icon the line crosses, or with -1 when it crosses none. Every item
        /// ends up listing all the wild reels.
        /// </summary>
        public override AbstractIntervalAction BuildRegularLineAnimation(
            List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            var animationData = new AnimationLinesData();
            var item = new AnimationLinesDataItem();

            // build lines batch
            foreach (var winLine in winLines)
            {
                // Win lines with LineIndex 0 get no drawn line and no item of their own. The rest
                // map onto the model's zero-based lines, so LineIndex 3 fetches GetLine(2).
                if (winLine.LineIndex == 0)
                {
                    continue;
                }

                item.LinesBatch.Add(lineModel.GetLine(winLine.LineIndex - 1));
            }

            animationData.Add(item);

            // wildsReels gets one entry per found wild block, so a reel holding two blocks is
            // listed twice.
            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds = new List<AbstractIntervalAction>();
            var wildsReels = new List<int>();

            // build wilds batch
            var wildAdvEnumerator = (Slot76WildEnumerator) WildEnumerator;
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                var viewReel = viewReels[reel];
                foreach (var wild in WildIcons)
                {
                    var wildIndex = viewReel.IndexOf(wild.IconIndex);
                    // A wild is handled only when some win line, LineIndex 0 included, has an icon
                    // in this column. That test does not change inside the loop, so a reel no win
                    // touches is skipped entirely.
                    while (wildIndex != -1 &&
                           ContainsReel(winLines, reel))
                    {
                        var containingReel = reel;
                        var wildIcon = wildAdvEnumerator.GetIconIndex(wild.IconIndex, reel, wildIndex, viewReels);
                        var wildPosition = wildAdvEnumerator.GetIconPosition(wild.IconIndex, reel, wildIndex, viewReels);

                        // A wild as tall as the reel fills every row, so the whole column in the
                        // caller's viewReels is overwritten with the wild id. The icons-batch
                        // check below then sees a wild in each of those cells.
                        if (WildEnumerator.WildSize == viewReel.Count)
                        {
                            for (var i = 0; i < viewReel.Count; i++)
                            {
                                viewReel[i] = wild.IconIndex;
                            }
                        }

                        wildsReels.Add(reel);
                        InsertWildAnimations(viewReels, startWilds, stopWilds, item, containingReel, wildPosition,
                            wildIcon, wildIndex);
                        item.IconsBatch.Add(new IconIndex(reel, wildIndex, wild.IconIndex, true));
                        // The search resumes just past this block: WildSize 3 at position 1 gives
                        // nextIndex 4, which ends the loop on a 4-row reel, while on a taller reel
                        // row 4 onward is still searched.
                        var nextIndex = wildPosition + WildEnumerator.WildSize;
                        wildIndex = nextIndex < viewReel.Count
                            ? viewReel.IndexOf(wild.IconIndex, nextIndex)
                            : -1;
                    }
                }
            }

            // build icons batch
            foreach (var winLine in winLines)
            {
                // addedLines is recreated for each win line, so it only stops one line from
                // getting more than one item when several of its cells hold wilds.
                var addedLines = new List<Line>();
                if (winLine.LineIndex == 0)
                {
                    continue;
                }

                foreach (var wild in WildIcons)
                {
                    foreach (var iconIndex in winLine.IconsIndexes)
                    {
                        // Icon indexes are flat, row by row: with reelCount 5, index 7 is reel 2,
                        // row 1.
                        var reel = iconIndex % reelCount;
                        var line = iconIndex / reelCount;
                        if (viewReels[reel][line] == wild.IconIndex && !addedLines.Contains(winLine))
                        {
                            item = MakeExcludedLineDataItem(winLine, viewReels, wild.IconIndex);
                            animationData.Add(item);
                            addedLines.Add(winLine);
                        }
                    }
                }

                // Lines with no wild cell fall through to an item built with -1.
                if (addedLines.Contains(winLine))
                {
                    continue;
                }

                item = MakeExcludedLineDataItem(winLine, viewReels, -1);
                animationData.Add(item);
            }

            // Every item, the first included, gets the full list of wild reels, so
            // StartLineAnimations finds the wilds on whichever item it is playing.
            for (var i = 0; i < animationData.Count; i++)
            {
                animationData[i].Wilds.AddRange(wildsReels);
            }

            var actionList = MakeRegularLineSequenceActions(viewReels, startWilds, stopWilds, animationData, config, sounds, config.BlinkIterations);
            return new SequenceAction(actionList);
        }

        /// <summary>
        /// Runs the same wild scan as BuildRegularLineAnimation but writes the reels straight into
        /// data[0].Wilds, so data must already hold at least one item. Icons go to the given item,
        /// and actions go to the given start and stop lists.
        /// </summary>
        protected override void BuildWildAnimations(List<List<int>> viewReels, List<Line> winLines,
            AnimationLinesData data, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
            AnimationLinesDataItem item)
        {
            var wildEnumerator = (Slot76WildEnumerator)WildEnumerator;
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                var viewReel = viewReels[reel];
                foreach (var wild in WildIcons)
                {
                    var wildIndex = viewReel.IndexOf(wild.IconIndex);
                    while (wildIndex != -1 &&
                           ContainsReel(winLines, reel))
                    {
                        var containingReel = reel;
                        var iconIndex = wild.IconIndex;
                        var wildIcon = wildEnumerator.GetIconIndex(iconIndex, reel, wildIndex, viewReels);
                        var wildPosition = wildEnumerator.GetIconPosition(iconIndex, reel, wildIndex, viewReels);

                        if (WildEnumerator.WildSize == viewReel.Count)
                        {
                            for (var i = 0; i < viewReel.Count; i++)
                            {
                                viewReel[i] = iconIndex;
                            }
                        }

                        data[0].Wilds.Add(reel);
                        InsertWildAnimations(viewReels, startWilds, stopWilds, item, containingReel, wildPosition,
                            wildIcon, wildIndex);
                        item.IconsBatch.Add(new IconIndex(reel, wildIndex, iconIndex, true));
                        var nextIndex = wildPosition + WildEnumerator.WildSize;

                        wildIndex = nextIndex < viewReel.Count
                            ? viewReel.IndexOf(iconIndex, nextIndex)
                            : -1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any icon of any win line, LineIndex 0 included, lies in column reel.
        /// For example, with reelCount 5, index 12 falls in reel 2.
        /// </summary>
        private bool ContainsReel(IEnumerable<Line> winLines, int reel)
        {
            foreach (var winLine in winLines)
            {
                foreach (var iconIndex in winLine.IconsIndexes)
                {
                    if (iconIndex % reelCount == reel)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Three steps run one after another: all wild start actions together, then the line
        /// animation wrapped in a RepeatAction alongside the line sounds, then all wild stop
        /// actions. The stop step begins only once the middle ParallelAction has finished.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels,
            List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
            AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var actionList = new List<AbstractIntervalAction>();

            // Play wilds animations
            actionList.Add(new ParallelAction(startWilds));

            actionList.Add(new ParallelAction(
                        new RepeatAction(
                            StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, config.BlinkIterations, WildIcons, (Slot76WildEnumerator)WildEnumerator, viewReels, wildActivator)),

                Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations, sounds,
                    WildIcons, WildEnumerator, viewReels, wildActivator)
                ));

            // Stop wilds animations
            actionList.Add(new ParallelAction(stopWilds));

            return actionList;
        }

        /// <summary>
        /// Plays the lines once rather than repeating. The order is wild starts, the win sound, one
        /// pass of StartLineAnimations, wild stops, and finally the win sound stopped.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeSequenceActions(List<List<int>> viewReels,
            List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
            AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            return new List<AbstractIntervalAction>
            {
                // Play wilds animations
                new ParallelAction(startWilds),

                Sounds.Play(sounds.GetWinSound()),

                StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, config.BlinkIterations, WildIcons, (Slot76WildEnumerator)WildEnumerator, viewReels, wildActivator),

                // Stop wilds animations
                new ParallelAction(stopWilds),

                Sounds.Stop(sounds.GetWinSound()),
            };
        }

        #endregion

        /// <summary>
        /// Measures the first unbroken run of the wild in the reel and maps its length to a row.
        /// Length 4 gives 2; length 3 gives 3 when row 0 is not the wild and 1 when it is; any
        /// other length gives -2. So [w,w,w,x] gives 1 and [x,w,w,w] gives 3, while -2 matches no
        /// row, so the boundary comparisons against it always pass.
        /// </summary>
        private static int GetBoundaryLine(List<int> viewReel, int wild)
        {
            return viewReel.SkipWhile(p => p != wild).TakeWhile(p => p == wild).Count() switch
            {
                4 => 2,
                3 => viewReel[0] != wild
                    ? 3
                    : 1,
                _ => -2
            };
        }

        /// <summary>
        /// Item 0 draws all its lines at once, starts cycle animations on its wilds and blinks.
        /// Each later item j stops wilds found only in item j-1, starts wilds found only in item j,
        /// plays "repeated" on its icons, blinks its lines and clears them. A blink is stretched to
        /// linesTime when that is positive. When nothing was queued, an EmptyAction is returned.
        /// </summary>
        public static AbstractIntervalAction StartLineAnimations(
            ReelEngine engine, IReelsLinesObject renderer, AnimationLinesData animationData, FastString animation,
            float blinkDuration, int blinkIterations, List<IconDescr> wildIcons,
            Slot76WildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
        {
            var linesTime = 0f;
            // The same blink action instance is added to the sequence once per item.
            var linesBlink = ActionPlans.Line.Blink(renderer, blinkDuration, blinkIterations);

            var masterPlans = new List<AbstractIntervalAction>();
            #region Regular Line
            // With an empty first LinesBatch, the first item's wild animations are not started
            // here either.
            if (animationData[0].LinesBatch.Count > 0)
            {
                masterPlans.Add(renderer.AddLinesToDraw(animationData[0].LinesBatch));
                if (wildActivator != null && animationData[0].Wilds.Count > 0)
                {
                    // Determine first wild icon position
                    IconIndex firstWild = null;
                    foreach (var icon in animationData[0].IconsBatch)
                    {
                        if (wildIcons.Any(p => p.IconIndex == icon.DrawableIndex))
                        {
                            firstWild = icon;
                            break;
                        }
                    }
                    if (firstWild != null)
                    {
                        linesTime = wildActivator.AnimationDuration(firstWild.Reel, firstWild.Line, firstWild.DrawableIndex, WildActivator.CycleAnimation);
                    }
                    // Wrapped in a FuncAction, so the activator is called when the sequence
                    // reaches this point rather than while the plan is being built.
                    masterPlans.Add(new FuncAction(() =>
                    {
                        for (var i = 0; i < animationData[0].Wilds.Count; i++)
                        {
                            var wild = animationData[0].Wilds[i];
                            var icons = animationData[0].IconsBatch.FindAll(p => p.Reel == wild);
                            foreach (var icon in icons)
                            {
                                var wildIndex = wildEnumerator.GetIconIndex(icon.DrawableIndex, icon.Reel, icon.Line, viewReels);
                                var wildPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, icon.Reel, icon.Line, viewReels);
                                wildActivator.Start(icon.Reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
                            }
                        }
                    }, true));
                }

                masterPlans.Add(linesTime > 0f ? new TimedAction(linesBlink, linesTime) : linesBlink);
            }

            #endregion
            #region iconic Line

            for (var j = 1; j < animationData.Count; j++)
            {
                #region linesAnims + wild start

                // linesTime is reset for each item, so one item's duration never carries over to
                // the next.
                linesTime = 0f;
                // These are set differences by IconIndex equality. prewIcons keeps icons found
                // only in the previous item, which get stopped; currIcons keeps icons found only
                // in this item, which get started. Icons present in both keep animating untouched.
                var prewIcons = new HashSet<IconIndex>(animationData[j - 1].IconsBatch);
                var currIcons = new HashSet<IconIndex>(animationData[j].IconsBatch);

                prewIcons.ExceptWith(currIcons);
                currIcons.ExceptWith(animationData[j - 1].IconsBatch);

                foreach(var icon in prewIcons)
                {
                    var iconIndex = icon.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null)
                    {
                        var reel = icon.Reel;
                        var line = icon.Line;
                        var lineToCheck = line > 0 ? line - 1 : line;
                        var boundaryLine = GetBoundaryLine(viewReels[reel], iconIndex);
                        var beforeWild = line != lineToCheck
                            ? viewReels[reel][lineToCheck]
                            : -1;
                        var wildIndex = wildEnumerator.GetIconIndex(icon.DrawableIndex, reel, line, viewReels);
                        var wildPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, reel, line, viewReels);
                        if (beforeWild == icon.DrawableIndex && lineToCheck != boundaryLine && line != boundaryLine)
                        {
                            for (var i = line; i >= 0; i--)
                            {
                                if (viewReels[reel][i] == icon.DrawableIndex)
                                {
                                    wildPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, reel, i, viewReels);
                                }
                            }
                        }
                        // reel, wildPosition and wildIndex are locals of this iteration, so each
                        // deferred call keeps its own values.
                        masterPlans.Add(new FuncAction(() =>
                        {
                            wildActivator.Stop(reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
                        }, true));
                    }
                }

                // The same position rule as above applies here, but it starts the cycle animation
                // for wilds that are new in this item.
                foreach(var icon in currIcons)
                {
                    var iconIndex = icon.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == iconIndex) && wildActivator != null)
                    {
                        var reel = icon.Reel;
                        var line = icon.Line;
                        var lineToCheck = line > 0 ? line - 1 : line;
                        var boundaryLine = GetBoundaryLine(viewReels[reel], iconIndex);
                        var beforeWild = line != lineToCheck
                            ? viewReels[reel][lineToCheck]
                            : -1;
                        var wildIndex = wildEnumerator.GetIconIndex(icon.DrawableIndex, reel, line, viewReels);
                        var wildPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, reel, line, viewReels);
                        if (beforeWild == icon.DrawableIndex && lineToCheck != boundaryLine && line != boundaryLine)
                        {
                            for (var i = line; i >= 0; i--)
                            {
                                if (viewReels[reel][i] == icon.DrawableIndex)
                                {
                                    wildPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, reel, i, viewReels);
                                }
                            }
                        }
                        masterPlans.Add(new FuncAction(() =>
                        {
                            wildActivator.Start(reel, wildPosition, wildIndex, WildActivator.CycleAnimation);
                        }));
                    }
                }

                #endregion

                // linesTime is assigned per icon, so the last icon that sets it decides the blink
                // length, not the longest one. An animated icon takes its scene animation's
                // duration if longer. That is then replaced by the cycle duration of the item's
                // first wild whenever the item lists wild reels, looked up with the current icon's
                // reel and the first wild's row. A non-animated icon takes its own wild cycle
                // duration.
                foreach (var icon in animationData[j].IconsBatch)
                {
                    if (icon.IsAnimated)
                    {
                        var sceneIcon = engine.IconModel.Icon(icon.DrawableIndex);
                        if (sceneIcon != null && sceneIcon.Actions.TryGetValue(animation, out var action))
                        {
                            if (action.Duration > linesTime)
                            {
                                linesTime = action.Duration;
                            }
                        }
                        if (animationData[j].Wilds.Count > 0 && wildActivator != null)
                        {
                            var firstWild = animationData[j].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
                            if (firstWild != null)
                            {
                                linesTime = wildActivator.AnimationDuration(icon.Reel, firstWild.Line, firstWild.DrawableIndex, WildActivator.CycleAnimation);
                            }
                        }
                        // Icons play the "repeated" animation, not the animation name passed in.
                        // After the blink, "repeated" is stopped on every icon of the item,
                        // including ones that never started it.
                        masterPlans.Add(ActionPlans.Line.StartAnimationOnIcon(engine, icon.Reel, icon.Line, FastString.Make("repeated")));
                    }
                    else if(wildActivator != null)
                    {
                        linesTime = wildActivator.AnimationDuration(icon.Reel, icon.Line, icon.DrawableIndex, WildActivator.CycleAnimation);
                    }
                }

                #region linesAnims + wild stop

                masterPlans.Add(renderer.AddLinesToDraw(animationData[j].LinesBatch));
                masterPlans.Add(linesTime > 0f ? new TimedAction(linesBlink, linesTime) : linesBlink);

                foreach (var icon in animationData[j].IconsBatch)
                {
                    masterPlans.Add(ActionPlans.Line.StopAnimationOnIcon(engine, icon.Reel, icon.Line, "repeated"));
                }

                // Clearing the lines here means the next item draws only its own lines.
                masterPlans.Add(renderer.ClearLines());

                #endregion
            }

            #endregion

            return masterPlans.Count > 0 ? new SequenceAction(masterPlans) : new EmptyAction();
        }
    }
}
