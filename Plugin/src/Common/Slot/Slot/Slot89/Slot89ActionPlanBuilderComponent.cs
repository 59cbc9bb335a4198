/*
 * Gives the machine environment an action plan builder whose fast-cash line animation also sets
 * the footer win. ProcessEnvironment creates a JekyllsJackpot fast-cash animator from the
 * environment's reel engine, line model, animation name and line renderer. It passes that animator
 * and the footer component from the constructor to Slot89ActionPlanBuilder. The builder splits the
 * winning lines into two groups and animates only the first. It writes the first group's win to
 * the footer before that animation and the combined total after it.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot77;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot89
{
    class Slot89ActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        FooterComponent _footerComponent;
        public Slot89ActionPlanBuilderComponent(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            AbstractActionPlanBuilder builder = CreateActionPlanBuilder(environment);
            environment.AbstractActionPlanBuilder = builder;
        }
        /// <summary>
        /// The new modifier hides the base method, so ProcessEnvironment calls this version.
        /// </summary>
        private new AbstractActionPlanBuilder CreateActionPlanBuilder(GameEnvironment environment)
        {
            var fastCashLineAnimator = new JekyllsJackpotFastCashLineAnimator(environment.ReelEngine, environment.LineModel,
                                                            environment.AnimationName, environment.LineRenderObject);
            
            // The same fast-cash animator instance is passed both to the builder and on to its
            // base.
            return new Slot89ActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject, environment.AnimationName, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, fastCashLineAnimator, _footerComponent);
        }
    }

    class Slot89ActionPlanBuilder : JekyllsJackpotActionPlanBuilder
    {
        private FooterComponent _footerComponent;
        /// <summary>
        /// The base receives null in one slot; the fast-cash animator is passed explicitly.
        /// </summary>
        public Slot89ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, JekyllsJackpotFastCashLineAnimator fastCashLineAnimator, Footer.FooterComponent footerComponent) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, null, fastCashLineAnimator)
        {
            _footerComponent = footerComponent;
        }
        void SetWin(long win)
        {
            // The second footer argument is always 0 here.
            _footerComponent.Footer.SetWin(win, 0L);
        }
        protected override AbstractIntervalAction BuildFastCashLineAnimation(IEnumerable<Line> winLines, List<List<int>> viewReels, IReelSoundModel soundModel, ISpinConfig config)
        {
            // Line 0 wins with a single icon are played first with their own animation; every
            // other win is added afterwards.
            var firstPart = winLines.Where(line => line.LineIndex == 0 && line.IconsIndexes.Count == 1).ToList();
            // This filter is the exact negation of the first, so each line lands in exactly one
            // part; a line-0 win with three icons goes here.
            var secondPart = winLines.Where(line => (line.LineIndex != 0 || !(line.IconsIndexes.Count == 1))).ToList();
            // Worked example: first part 50 and second part 120 make the footer show 50, then 170.
            long winAmount1 = firstPart.Sum(x => x.WinAmount);
            long winAmount2 = secondPart.Sum(x => x.WinAmount);
            // The footer shows the first part's win, then the running total once the first
            // animation finishes.
            var setFirstWin = new FuncAction(() => SetWin(winAmount1), true);
            var setSecondWin = new FuncAction(() => SetWin(winAmount1 + winAmount2), true);
            if (firstPart.Count > 0)
            {
                // Only the first part is animated; second-part lines contribute to the total but
                // get no animation from this override.
                AbstractIntervalAction oldWinbehavior = _fastCashLineAnimator.BuildFastCashLineAnimation(firstPart, viewReels, soundModel, config);
                
                // Sequential order means the total replaces the first win only after the animation
                // action completes.
                return new SequenceAction(setFirstWin, oldWinbehavior, setSecondWin);
            }
            // Without a first part the total is set directly with no animation.
            return setSecondWin;
        }

    }
}
