/*
 * Builds the regular win-line sequence for a title with a big-icon component, in three ordered
 * steps: start wilds, then run the big-icon and line animation together with the line sound, then
 * stop wilds. The component is passed in at construction and used each time a plan is built, both
 * for its animation and for that animation's duration.
 */
using System.Collections.Generic;
using Evtero.Actions;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.Slot.Slot73;
using Evtero.Graphics;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// Plays line animations alongside the big-icon animation supplied by the big icons component.
    /// </summary>
    class Slot73ActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Set once by the constructor. It supplies the animation that runs before each
        /// line-animation pass and the delay that holds back the line sound.
        /// </summary>
        private Slot73BigIconsComponent _bigIconComponent;

        public Slot73ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, Slot73BigIconsComponent bigIconComponent)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _bigIconComponent = bigIconComponent;
        }

        /// <summary>
        /// Order: start wilds, then the looping line animation and the one-shot sound together,
        /// then stop wilds.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(
            List<List<int>> viewReels, 
            List<AbstractIntervalAction> startWilds, 
            List<AbstractIntervalAction> stopWilds, 
            AnimationLinesData data, 
            ISpinConfig config, 
            IReelSoundModel sounds, 
            int blinkIterations)
        {
            var ret = new List<AbstractIntervalAction>();
            ret.Add(new ParallelAction(startWilds));
            // There are two parallel branches. The repeating branch replays the big-icon animation
            // before every pass of line animations. The sound branch runs once: it waits
            // BigIconAnimationDuration and then starts the line sound, so the sound begins only
            // after the first big-icon animation's time has passed.
            ret.Add(
                new ParallelAction(
                    new AbstractIntervalAction[] 
                    { 
                        new RepeatAction(
                            new SequenceAction(
                                _bigIconComponent.RunRegularAnimation(),
                                ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator)
                            )
                        ),
                        new SequenceAction(
                            _bigIconComponent.BigIconAnimationDuration(),
                            ActionPlans.Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)   
                        )
                    }
                )
            );
            // Wilds are stopped only after the animation and sound step finishes, because the list
            // steps run in order.
            ret.Add(new ParallelAction(stopWilds));

            return ret;
        }
    }
}
