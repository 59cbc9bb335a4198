/*
 * Builds the timed action plans for stopping an anticipated spin and for showing wild and scatter
 * wins. BuildScatterLineAnimation walks every reel, wild descriptor and row, queuing start, delay
 * and extra-animation actions for each wild that begins a run and belongs to a win, plus matching
 * stop actions. It then gathers scatter positions into a second batch with coloured lines. The
 * plan runs in order: stop the spin sound, play the wild actions together, play the line
 * animations and line sounds together, then stop the wild animations. The method may overwrite
 * rows of viewReels with the wild index, and the line animations read that changed data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot72
{
    /// <summary>
    /// Keeps the base ways-based builder and overrides only the anticipated stop plan and the
    /// scatter and wild win plan.
    /// </summary>
    class Slot72NWaysActionPlanBuilder : NWaysActionPlanBuilder
    {
        /// <summary>
        /// Adds no state of its own; every argument goes to the base unchanged.
        /// </summary>
        public Slot72NWaysActionPlanBuilder(ReelEngine engine,
                                         ILineModel lineModel,
                                         IReelsLinesObject lineRenderer,
                                         FastString animationName,
                                         IList<IReelAnimationActivator> anticipatorActivator,
                                         IReelAnimationActivator wildActivator,
                                         IReelAnimationActivator featureActivator,
                                         List<IconDescr> wildIcons,
                                         IWildEnumerator wildEnumerator,
                                         List<int> miniGameIndexes)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, miniGameIndexes)
        {

        }

        /// <summary>
        /// Uses the Slot72 anticipation stop in place of the base one, passing the anticipator
        /// activators and sounds through.
        /// </summary>
        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            // The spin sound fades out once the anticipated stop completes, not at the same time.
            return new SequenceAction(new List<AbstractIntervalAction>
                {
                    Slot72ActionPlans.Spin.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                    ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
                }, true);
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<ReelsEngine.BaseGame.ReelNetAPI.Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            // The first batch is added to the list before it is filled; the wild loop below adds
            // to it, and a second batch for scatters is made after the loop.
            AnimationLinesData lineAnimationData = new AnimationLinesData();
            AnimationLinesDataItem batchLinesDataItem = new AnimationLinesDataItem();
            lineAnimationData.Add(batchLinesDataItem);

            // Stays null when no win line has index 0, and then the scatter batch stays empty.
            List<int> scatterLines = null;
            for (int i = 0; i < winLines.Count; i++)
            {
                // Line index 0 carries the scatter win positions.
                if (winLines[i].LineIndex == 0)
                {
                    scatterLines = winLines[i].IconsIndexes;
                    // Only the first line with index 0 is used.
                    break;
                }
            }

            // Start actions go into the parallel wild step; stop actions go into the final step.
            var actions = new List<AbstractIntervalAction>();
            var endWildAnimationActions = new List<AbstractIntervalAction>();
            for (int reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
            {
                foreach (var wildDescr in WildIcons)
                {
                    for (int lineIndex = 0; lineIndex < viewReels[reelIndex].Count; lineIndex++)
                    {
                        // Per-iteration copy of the row, so the closures below capture this row
                        // and not the shared loop variable.
                        int currentLine = lineIndex;
                        int wildIndex = wildDescr.IconIndex;
                        // For row 0 this equals the current row, which makes prevIcon -1, so a
                        // wild in row 0 always counts as the start of a run.
                        int firstWild = lineIndex > 0 ? lineIndex - 1 : lineIndex;
                        int currentIcon = viewReels[reelIndex][currentLine];
                        // A wild animates only at the start of a run, where the icon above it
                        // differs.
                        int prevIcon = currentLine != firstWild ? viewReels[reelIndex][firstWild] : -1;

                        var reelLength = viewReels[reelIndex].Count;
                        // Wilds from this row down to the first other icon; e.g. a reel [3, 2, 2,
                        // 5] at row 1 with wild 2 gives two items.
                        var wildCount = viewReels[reelIndex].GetRange(currentLine, reelLength - currentLine).TakeWhile(p => p == wildIndex).ToList();
                        // Every row from this one to the bottom, e.g. rows 1, 2 and 3 on a 4-row
                        // reel at row 1; ContainsReel checks them against the win lines.
                        var lastWild = Enumerable.Range(currentLine, reelLength - currentLine).ToList();

                        var includeWild = ContainsReel(winLines, viewReels, reelIndex, lastWild);
                        // Animates only when the wild is in a win, starts its run, matches this
                        // descriptor, and an activator exists.
                        if (currentLine != -1 && includeWild && currentIcon != prevIcon && currentIcon == wildDescr.IconIndex && wildActivator != null)
                        {
                            // Copy of the reel index for the closures, for the same reason as
                            // currentLine.
                            int closureReel = reelIndex;

                            #region FIX for unstable multiply plus animation
                            // The wild position and index are captured before the closures below,
                            // so each action uses this wild's values.
                            int wildPosition = WildEnumerator.GetIconPosition(lineIndex, wildCount.Count());
                            int wildOnScreenId = WildEnumerator.GetIconIndex(wildDescr.IconIndex, reelIndex, viewReels);
                          var wildRange = WildEnumerator.WildSize;
                          // A non-long wild that fills the whole reel is written into every row of
                          // viewReels, so the line animations that follow see a full wild reel.
                          if (wildRange == reelLength && !wildDescr.IsLong)
                          {
                            for (var j = 0; j < viewReels[closureReel].Count; j++)
                            {
                              viewReels[reelIndex][j] = wildDescr.IconIndex;
                            }
                          }
                            #endregion

                            // A reel with several separate wild runs is listed once per run.
                            batchLinesDataItem.Wilds.Add(reelIndex);
                            // These all go into one parallel step, so the delay keeps that step
                            // open for the animation length and does not postpone the actions
                            // beside it.
                            actions.Add(new FuncAction(() => wildActivator.Start(closureReel, wildPosition, wildOnScreenId, currentLine), true));
                            actions.Add(ActionPlans.Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildOnScreenId, currentLine)));
                            actions.Add(new FuncAction(() => StartAdditionalWildAnimation(viewReels), true));
                            // Stop actions are collected apart from the rest and run only after
                            // the line and sound animations end.
                            endWildAnimationActions.Add(new FuncAction(() => wildActivator.Stop(closureReel, wildPosition, wildOnScreenId, currentLine), true));
                            // Marks the top cell of the wild run for the line animation.
                            batchLinesDataItem.IconsBatch.Add(new IconIndex(reelIndex, lineIndex, wildDescr.IconIndex, true));
                        }
                    }
                }
            }

            batchLinesDataItem = new AnimationLinesDataItem();
            if (scatterLines != null)
            {
                foreach (var s in scatterLines)
                {
                    // One yellow line per scatter position, taken from the line model's bound line
                    // for that position.
                    batchLinesDataItem.LinesBatch.Add(
                            new ColoringLine(Evtero.Color.Yellow, lineModel.GetSymbolBoundLine(s).Line)
                            );

                    // Scatter positions are flat indices across rows; with 5 reels, 7 gives reel
                    // 2, row 1.
                    var reel = s % reelCount;
                    var line = s / reelCount;
                    var icon = viewReels[reel][line];
                    batchLinesDataItem.IconsBatch.Add(new IconIndex(reel, line, icon, true));
                }
            }
            // Added even when there are no scatters.
            lineAnimationData.Add(batchLinesDataItem);

            var result = new List<AbstractIntervalAction>();
            // Spin sound stops before the wild animations start.
            result.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
            result.Add(new ParallelAction(actions));

            // Line animations and line sounds start together with the same blink settings and the
            // possibly overwritten viewReels.
            result.Add(new ParallelAction(
                ActionPlans.Line.StartLineAnimations(engine,
                                         lineRenderer,
                                         lineAnimationData,
                                         animationName,
                                         config.BlinkDuration,
                                         config.BlinkIterations,
                                         WildIcons,
                                         WildEnumerator,
                                        viewReels,
                                         wildActivator),
                ActionPlans.Sounds.StartLineSound(engine,
                                      lineAnimationData,
                                      animationName,
                                      config.BlinkDuration,
                                      config.BlinkIterations,
                                      sounds,
                                      WildIcons,
                                      WildEnumerator,
                                      viewReels,
                                      wildActivator)));
            // Wild animations are stopped only after the line step has finished.
            result.Add(new ParallelAction(endWildAnimationActions));

            return new SequenceAction(result);
        }
    }
}
