/*
 * Builds the wild-symbol animation plan for a spin result. It scans every reel for each configured
 * wild icon and acts only on the first icon of each run of consecutive wilds. For each such run it
 * schedules an intro start on the wild activator and a cycle start, plus delays for both
 * durations, and it schedules a stop of the cycle. The result plays all start actions as one
 * parallel group and then all stop actions as a second. When a wild fills a whole reel, the reel
 * in the passed-in viewReels is overwritten with the wild index.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.ReelEngineExtentions;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot58
{
    internal class PhoenixActionPlanBuilder : BaseActionPlanBuilder
    {
        public PhoenixActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        /// <summary>
        /// Declared with new, so it hides the base method. Calls made through a reference typed as
        /// the base builder reach the base version, not this one.
        /// </summary>
        public new AbstractIntervalAction BuildWildAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            var animation = new AnimationLinesData();
            var batch = new AnimationLinesDataItem();

            foreach (var line in winLines)
            {
                // Win line index 0 is skipped, and the others map to the model's zero-based lines.
                // For example, LineIndex 3 reads GetLine(2).
                if (line.LineIndex != 0)
                {
                    batch.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                }
            }

            animation.Add(batch);

            var startAnimations = new List<AbstractIntervalAction>();
            var stopAnimations = new List<AbstractIntervalAction>();

            var allReelsMustShowCycle = new List<int>();

            for (int reel = 0; reel < viewReels.Count; reel++)
            {
                foreach (var wildIconDescr in WildIcons)
                {
                    for (int reelIndex = 0; reelIndex < viewReels[reel].Count; reelIndex++)
                    {
                        // The for-loop variables are copied into locals because the FuncAction
                        // lambdas capture them and run later.
                        var closureReelIndex = reelIndex;
                        // pos is the previous row, except for row 0 where it is the same row.
                        // There prevIcon becomes -1, so row 0 always counts as the start of a run.
                        var pos = closureReelIndex > 0 ? reelIndex - 1 : reelIndex;
                        var icon = viewReels[reel][closureReelIndex];
                        var prevIcon = closureReelIndex != pos ? viewReels[reel][pos] : -1;
                        var wildIndex = wildIconDescr.IconIndex;
                        var reelWholecount = viewReels[reel].Count;
                        // Length of the wild run starting at this row. For reel [5, W, W, 3] at
                        // row 1, the range [W, W, 3] gives a count of 2.
                        var wildReelCount = viewReels[reel].GetRange(closureReelIndex, reelWholecount - closureReelIndex).ToList().TakeWhile(r => r == wildIndex).ToList().Count();

                        // An icon equal to the one above is skipped, so each run is handled once.
                        // In [5, W, W, 3], row 1 is handled and row 2 is not.
                        if (closureReelIndex != -1 && icon != prevIcon)
                        {
                            if (icon == wildIconDescr.IconIndex)
                            {
                                if (wildActivator != null)
                                {
                                    var closureReel = reel;
                                    var wildPosition = WildEnumerator.GetIconPosition(reelIndex, wildReelCount);
                                    var wildIconIndex = WildEnumerator.GetIconIndex(wildIconDescr.IconIndex, reel, viewReels);
                                    // A wild as tall as the reel that isn't flagged long turns the
                                    // entire reel column into the wild index. This changes the
                                    // caller's viewReels list.
                                    if (WildEnumerator.WildSize == reelWholecount && !wildIconDescr.IsLong)
                                    {
                                        for (int icondescr = 0; icondescr < viewReels[closureReel].Count; icondescr++)
                                        {
                                            viewReels[reel][icondescr] = wildIconDescr.IconIndex;
                                        }
                                    }

                                    allReelsMustShowCycle.Add(reel);

                                    startAnimations.Add(new FuncAction(() =>
                                        {
                                            // The intro start passes the row index as the
                                            // animation number, and the next action starts the
                                            // cycle animation.
                                            wildActivator.Start(closureReel, wildPosition, wildIconIndex, closureReelIndex);
                                        }
                                    ));

                                    startAnimations.Add(new FuncAction(() =>
                                        {
                                            wildActivator.Start(closureReel, wildPosition, wildIconIndex, WildActivator.CycleAnimation);
                                        }
                                    ));

                                    // Both delays sit in the start group next to the start calls,
                                    // so they set how long that group lasts before the stop group
                                    // runs.
                                    startAnimations.Add(ActionPlans.Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildIconIndex, closureReelIndex)));
                                    startAnimations.Add(ActionPlans.Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildIconIndex, WildActivator.CycleAnimation)));

                                    stopAnimations.Add(new FuncAction(() =>
                                        {
                                            wildActivator.Stop(closureReel, wildPosition, wildIconIndex, WildActivator.CycleAnimation);
                                        }
                                    ));
                                }
                            }
                        }
                    }
                }
            }

            // Stops run only after the whole start group is done.
            return new SequenceAction(
                  new List<AbstractIntervalAction> {
                                                      new ParallelAction(startAnimations),
                                                      new ParallelAction(stopAnimations),
                                                       });
        }
    }
}
