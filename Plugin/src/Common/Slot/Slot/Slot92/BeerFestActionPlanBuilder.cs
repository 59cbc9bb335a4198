/*
 * Lets free-spin, scatter and bonus win-line animations play together with an extra animation
 * taken from the ordinary-wilds component. Each of the three overrides builds the base long-icon
 * animation with unchanged arguments and wraps it in a ParallelAction beside AdditionalAnimation.
 * The component instance comes from the constructor and is shared with whoever else holds it. Its
 * IsWin and Animation are therefore read at build time, not copied here.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.LongIcons;
using Plugin.Common.Slot.Slot.Slot92.Wilds;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot92
{
    class BeerFestActionPlanBuilder : LongIconsActionPlanBuilder
    {
        private readonly BeerFestOrdinaryWildsComponent _ordinaryWildsComponent;
        public BeerFestActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, 
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, 
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<IconDescr> longsIcons, BeerFestOrdinaryWildsComponent ordinaryWildsComponent)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, longsIcons)
        {
            _ordinaryWildsComponent = ordinaryWildsComponent;
        }

        /// <summary>
        /// Re-evaluated on every read, so each build sees the component's current IsWin. When IsWin
        /// is false an EmptyAction is used, and the parallel action then has only the base
        /// animation's effect.
        /// </summary>
        private AbstractIntervalAction AdditionalAnimation
        {
            get 
            {
                return _ordinaryWildsComponent.IsWin ? _ordinaryWildsComponent.Animation : new EmptyAction();
            } 
        }

        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // Only these three overrides in this class add the extra animation.
            return new ParallelAction(AdditionalAnimation, base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds));
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            return new ParallelAction(AdditionalAnimation, base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds));
        }

        public override AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            return new ParallelAction(AdditionalAnimation, base.BuildBonusLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds));
        }
    }
}
