/*
 * Adjusts the base action plan builder in two ways. A reel also counts as contained whenever any
 * of its visible cells holds icon id 16. Excluded-line animation data is built by walking the win
 * line's icon indexes and splitting each into reel and row. On the first reel, the drawable id may
 * be replaced by FixDrawableId. Each icon adds its own coloured bound segment and cuts the line's
 * polyline further, and the cut polyline that remains is added last in white.
 */
using System.Collections.Generic;
using Evtero.Actions;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame
{
    class Slot68ActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// FixDrawableId compares strictly against both limits. Only ids above 17 are replaced, and
        /// only ids below 12 are used as replacements, so 17 and 12 themselves never qualify.
        /// </summary>
        private const int MIN_TRANSFORM_ICON_ID = 17;
        private const int MAX_SIMPLE_ICON_ID = 12;

        public Slot68ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        /// <summary>
        /// The base result is always computed first, but it is only returned when no cell on this
        /// reel holds id 16.
        /// </summary>
        protected override bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
        {
            bool ret = base.ContainsReel(winLines, viewReels, reel, wildIndxes);

            for (int i = 0; i < viewReels[reel].Count; i++)
            {
                if (viewReels[reel][i] == 16)
                {
                    return true;
                }
            }

            return ret;
        }


        protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            AnimationLinesDataItem ret = new AnimationLinesDataItem();
            // LineIndex is one-based here, while lineModel is indexed from zero.
            int lineIndex = winLine.LineIndex - 1;
            var excludingLine = lineModel.GetLineData(lineIndex);
            // The colour comes from the line's first vertex and is applied to every icon's bound
            // segment below.
            var color = lineModel.GetLine(lineIndex).Line.Vertices[0].Color;
            var width = lineModel.GetLine(lineIndex).Line.Width;
            foreach (var index in winLine.IconsIndexes)
            {
                // Icon indexes are row-major. With reelCount 5, index 12 gives reel 2, row 2.
                int reelIndex = index % reelCount;
                int lineItem = index / reelCount;

                int iconIndex = FixDrawableId(winLine.IconsIndexes, viewReels, reelIndex, lineItem);

                int reelSize = viewReels[reelIndex].Count;
                bool isMatches = iconIndex == wildIconIndex;
                // A cell is semi-wild only if its id equals wildIconIndex and the wild size equals
                // the reel's visible size. With the default of -1, this needs a drawable id of -1.
                bool isSemiWild = isMatches && (WildEnumerator.WildSize == reelSize);

                ret.IconsBatch.Add(new IconIndex(reelIndex, lineItem, iconIndex, !isSemiWild));

                var dataItem = GetBoundParams(isSemiWild, reelIndex, index, iconIndex);
                dataItem.Item1.Color = color;
                // The exclusion accumulates: each icon's bounds are cut from the polyline left by
                // the previous icons.
                excludingLine = lineExcluder.Exclude(excludingLine, dataItem.Item2);

                ret.LinesBatch.Add(new ReelsEngine.Lines.ColoringLine(dataItem.Item1));
            }
            // The remaining polyline is added after all icon segments, so it is the last entry in
            // LinesBatch.
            ret.LinesBatch.Add(new ReelsEngine.Lines.ColoringLine(Evtero.Color.White, new Evtero.Graphics.Polyline(excludingLine, width, false)));

            return ret;
        }

        /// <summary>
        /// Only reel 0 is ever changed. If its id is above 17, the loop scans the line's icons from
        /// the second entry on and takes the first id below 12. For example, with 18, 18, 5 it
        /// returns 5; if no id is below 12, it keeps 18. The lineIndex parameter is a row within
        /// the reel.
        /// </summary>
        private int FixDrawableId(List<int> winLine, List<List<int>> viewReels, int reelIndex, int lineIndex)
        {
            int drawableId = viewReels[reelIndex][lineIndex];
            if (reelIndex > 0)
            {
                return drawableId;
            }

            if (drawableId > MIN_TRANSFORM_ICON_ID)
            {
                for (int i = 1; i < winLine.Count; i++)
                {
                    int subSequenceReelIndex = winLine[i] % reelCount;
                    int subSequenceLineItem = winLine[i] / reelCount;
                    int subSequenceDrawableId = viewReels[subSequenceReelIndex][subSequenceLineItem];

                    if (subSequenceDrawableId < MAX_SIMPLE_ICON_ID)
                    {
                        drawableId = subSequenceDrawableId;
                        break;
                    }
                }
            }
            return drawableId;
        }
    }
}
