using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Slot.Slot88
{
    class Slot88ActionPlanBuilder : BaseActionPlanBuilder
    {
        public Slot88ActionPlanBuilder(ReelEngine engine, global::ReelsEngine.Lines.ILineModel lineModel, ReelsEngine.ReelsSceneObjects.IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, ReelsEngine.IWildEnumerator wildEnumerator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, ReelsEngine.IReelSoundModel sounds)
        {
            // The start-spin sound fades only after the whole anticipation stop sequence has
            // finished.
            return new SequenceAction(new List<AbstractIntervalAction>
                {
                    Slot88ActionPlans.Spin.AnticipationSpinStop(engine, viewReels, config, spinConfig,
                                                                anticipatorActivator, sounds),
                    global::ReelsEngine.BaseGame.ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
                }, true);
        }

        /// <summary>
        /// Builds line batches for all paying lines, then a separate batch highlighting line 0
        /// icons outside free spins.
        /// </summary>
        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, ReelsEngine.IReelSoundModel sounds)
        {
            var iconsLinesData = new AnimationLinesData();
            var batchData = new AnimationLinesDataItem();
            foreach (Line winLine in winLines)
            {
                if (winLine.LineIndex != 0)
                {
                    // LineIndex 0 is not a drawn line, so paid lines map to model line LineIndex -
                    // 1.
                    batchData.LinesBatch.Add(lineModel.GetLine(winLine.LineIndex - 1));
                }
            }
            iconsLinesData.Add(batchData);


            List<int> noScatterLineIndexes = null;

            // During free spins line 0 icons are not highlighted, leaving the second batch empty.
            if (!Slot88HorseAnimComponent.GetFreeSpinsState())
            {
                if (winLines.Exists(line => line.LineIndex == 0))
                {
                    noScatterLineIndexes = new List<int>();
                }
                for (int i = 0; i < winLines.Count; i++)
                {
                    if (winLines[i].LineIndex == 0)
                    {
                        noScatterLineIndexes.AddRange(winLines[i].IconsIndexes);
                    }                            
                }
            }


            var animations = new List<AbstractIntervalAction>();
            var lastShowLineAction = new List<AbstractIntervalAction >();
            BuildWildAnimations(viewReels, winLines, iconsLinesData, animations, lastShowLineAction, batchData);


            // The first batch is already stored in iconsLinesData, so reusing the variable does
            // not lose it.
            batchData = new AnimationLinesDataItem();
            if (noScatterLineIndexes != null)
            {
                foreach (int point in noScatterLineIndexes)
                {
                    batchData.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(point).Line));
                    // Icon indexes are row-major: point 8 with 6 reels is reel 2, row 1.
                    int reelIndex = point % reelCount;
                    int rowIndex = point / reelCount;
                    int drawId = FixDrawableId(viewReels[reelIndex][rowIndex]);
                    batchData.IconsBatch.Add(new IconIndex(reelIndex, rowIndex, drawId, true));
                }
            }
            iconsLinesData.Add(batchData);
            return new SequenceAction(MakeCustomSequenceActions(viewReels, animations, lastShowLineAction, iconsLinesData, config, sounds, config.BlinkIterations));
        }

        protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            var item = new AnimationLinesDataItem();
            int lineIndex = winLine.LineIndex - 1;
            PolylineData lineData = lineModel.GetLineData(lineIndex);
            Polyline line = lineModel.GetLine(lineIndex).Line;
            // Every icon frame takes the color of the line's first vertex, so the frames match
            // their line.
            Color color = line.Vertices[0].Color;
            float width = line.Width;
            foreach (int iconIndex in winLine.IconsIndexes)
            {
                int reelIndex = iconIndex % reelCount;
                int rowIndex = iconIndex / reelCount;
                int drawId = FixDrawableId(viewReels[reelIndex][rowIndex]);
                int wildSize = viewReels[reelIndex].Count;
                // A cell counts as wild only when its id matches and the reel height equals the
                // enumerator's wild size, so its frame is drawn without the icon animation.
                bool isWild = drawId == wildIconIndex && WildEnumerator.WildSize == wildSize;
                item.IconsBatch.Add(new IconIndex(reelIndex, rowIndex, drawId, !isWild));
                // The bound gives both the frame to draw and the area to cut from the line; the
                // two are used in that order below.
                Tuple<ColoringLine, PolylineData> bound = GetBoundParams(isWild, reelIndex, iconIndex, drawId);
                bound.Item1.Color = color;
                // Each icon bound is cut out of the line so the line is drawn only between icons.
                lineData = lineExcluder.Exclude(lineData, bound.Item2);
                item.LinesBatch.Add(new ColoringLine(bound.Item1));
            }
            // What is left of the line after every icon area is cut out is drawn in white at the
            // original width, after all frames in the batch.
            item.LinesBatch.Add(new ColoringLine(Color.White, new Polyline(lineData, width, false)));
            return item;
        }

        /// <summary>
        /// Maps shifted ids back to base drawable ids: 17 to 27 minus 15, 28 and 29 minus 28, 30
        /// and above minus 30; e.g. 20 becomes 5.
        /// </summary>
        private int FixDrawableId(int id)
        {
            // Ids of 16 and below are returned unchanged; e.g. 28 becomes 0 and 31 becomes 1.
            int rId = id;
            if (id > 16 && id < 28)
            {
                rId = id - 15;
            }
            else if (id > 27 && id < 30)
            {
                rId = id - 28;
            }
            else if (id > 29)
            {
                rId = id - 30;
            }
            return rId;
        }
    }
}
