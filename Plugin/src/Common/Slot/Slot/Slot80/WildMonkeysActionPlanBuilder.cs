/*
 * Before the base class builds the regular win-line animation, the visible reel grid is rewritten
 * in place. Each icon id listed in SURPRISE_ICONS_INDEXES is shifted by SURPRISE_WILDS_OFFSET, so
 * the line animation is built from the shifted ids. The caller's lists are changed, not copied.
 */
using System.Collections.Generic;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Actions;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysActionPlanBuilder : BaseActionPlanBuilder
    {
        public WildMonkeysActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
            FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config,
            IReelSoundModel sounds)
        {
            // This must run before the base call, because the base builds its animation from the
            // ids in viewReels as they stand at that moment.
            PrepareReelIcons(viewReels);
            return base.BuildRegularLineAnimation(winLines, viewReels, config, sounds);
        }

        static void PrepareReelIcons(List<List<int>> viewReels)
        {
            for (var reelIdx = 0; reelIdx < viewReels.Count; reelIdx++)
            {
                for (var iconIdx = 0; iconIdx < viewReels[reelIdx].Count; iconIdx++)
                {
                    if (WildMonkeysConstants.SURPRISE_ICONS_INDEXES.Contains(viewReels[reelIdx][iconIdx]))
                    {
                        // For example, 11 becomes 20 and 14 becomes 23. Shifted ids are outside
                        // 11..14, so a second pass over the same grid leaves them unchanged.
                        viewReels[reelIdx][iconIdx] += WildMonkeysConstants.SURPRISE_WILDS_OFFSET;
                    }
                }
            }
        }
    }
}
