/*
 * Swaps in its own anticipated-stop plan, built on JekyllsSantaSpin's reel-stop action, and
 * otherwise reuses the inherited jackpot action plan builder with the same arguments.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.Slot.Slot77;
using ReelsEngine;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot103
{
    /// <summary>
    /// Adds no fields of its own; the anticipated-stop plan is the only overridden behaviour shown.
    /// </summary>
    internal class JekyllsSantaJackpotActionPlanBuilder : JekyllsJackpotActionPlanBuilder
    {
        /// <summary>
        /// Every argument goes unchanged to the base builder, and the body adds nothing.
        /// </summary>
        public JekyllsSantaJackpotActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, ICustomBonusGraphicsSlotParams bonusParams, JekyllsJackpotFastCashLineAnimator fastCashLineAnimator) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, bonusParams, fastCashLineAnimator)
        {

        }

        /// <summary>
        /// The jackpot variant stops anticipated spins with its own reel-stop sequence, then fades
        /// out the start-spin sound after the reels stop.
        /// </summary>
        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, ReelsEngine.IReelSoundModel sounds)
        {
            // The sequence runs the anticipation stop to completion before the fade begins, so
            // reversing the two entries would cut the start-spin sound before the stop plays out.
            return new SequenceAction(new List<AbstractIntervalAction>
                                          {
                                              JekyllsSantaSpin.AnticipationSpinStop(this.engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                                              ReelsEngine.BaseGame.ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
                                          });
        }
    }
}
