/*
 * Builds action plans that reuse the base line-animation logic but re-resolve which stopped icon
 * each highlighted cell draws. After the base class builds an excluded-line item, every icon in
 * its batch gets its DrawableIndex from the engine, and the row is shifted first when the engine
 * reports a negative value.
 */
using System.Collections.Generic;

using Evtero;

using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenActionPlanBuilder : BaseActionPlanBuilder
    {
        public HalloweenActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
                                FastString animationName, IList<IReelAnimationActivator> anticipatorActivator,
                                IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
                                List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator,
                    wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            AnimationLinesDataItem item = base.MakeExcludedLineDataItem(winLine, viewReels, wildIconIndex);

            foreach (IconIndex iconIndex in item.IconsBatch)
            {
                // A non-negative result from the engine is used directly as the drawable index.
                int drawableIndex = engine.GetStopedIconIndex(iconIndex.Reel, iconIndex.Line);
                if (drawableIndex >= 0)
                {
                    iconIndex.DrawableIndex = drawableIndex;
                }
                else
                {
                    iconIndex.Line += drawableIndex;
                    iconIndex.DrawableIndex = engine.GetStopedIconIndex(iconIndex.Reel, iconIndex.Line);
                }
            }
            return item;
        }
    }
}
