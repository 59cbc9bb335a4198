/*
 * Builds the ordered list of actions that presents a winning spin in this slot, reusing every
 * dependency held by the base plan builder. MakeSequenceActions returns three entries. The first
 * is a parallel group that starts the wild animations, plays the win sound and starts the line
 * animations. The second is a parallel group that stops the wilds, and the third stops the win
 * sound obtained from the same sound model.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot101
{
    internal class MobyDickActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// All arguments go to the base builder unchanged; MakeSequenceActions later reads the
        /// engine, line renderer, animation name, wild activator, wild icons and wild enumerator
        /// back from it.
        /// </summary>
        public MobyDickActionPlanBuilder(ReelsEngine.ReelEngine engine,
                                         ILineModel lineModel,
                                         IReelsLinesObject lineRenderer,
                                         FastString animationName,
                                         IList<IReelAnimationActivator> anticipatorActivator,
                                         IReelAnimationActivator wildActivator,
                                         IReelAnimationActivator featureActivator,
                                         List<IconDescr> wildIcons,
                                         IWildEnumerator wildEnumerator)
                : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        protected override List<AbstractIntervalAction> MakeSequenceActions(List<List<int>> viewReels,
                                                                            List<AbstractIntervalAction> startWilds,
                                                                            List<AbstractIntervalAction> stopWilds,
                                                                            AnimationLinesData data,
                                                                            ISpinConfig config,
                                                                            IReelSoundModel sounds,
                                                                            int blinkIterations)
        {
            var result = new List<AbstractIntervalAction>();

            // The start wilds, the win sound and the line animation share one parallel group so
            // they begin together. The line animation gets the configured blink duration, the wild
            // icon list and enumerator, and the visible reels.
            result.Add(new ParallelAction(
                                          new ParallelAction(startWilds),
                                          Sounds.Play(sounds.GetWinSound()),
                                          Line.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, 1, WildIcons, WildEnumerator, viewReels, wildActivator)));

            // Wild stop actions are added as a separate entry after the start group rather than
            // inside it.
            result.Add(new ParallelAction(stopWilds));
            result.Add(Sounds.Stop(sounds.GetWinSound()));

            return result;
        }
    }
}
