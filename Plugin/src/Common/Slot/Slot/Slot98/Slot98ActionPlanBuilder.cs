/*
 * Builds the base action plan unchanged, except that the animation played before the win lines
 * comes from the voice component passed in at construction.
 */
using System.Collections.Generic;

using Evtero;
using Evtero.Actions;

using Plugin.Common.Slot.Components;

using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot98
{
    /// <summary>
    /// Plays a random voice line before the win lines play.
    /// </summary>
    internal class Slot98ActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Set once in the constructor. It must not be null, because building the pre-lines
        /// animation calls into it.
        /// </summary>
        private readonly RandomVoiceComponent _randomVoiceComponent;

        /// <summary>
        /// Every argument but the last goes straight to the base builder. Only the voice component
        /// is kept here.
        /// </summary>
        public Slot98ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
                                       FastString animationName, IList<IReelAnimationActivator> anticipatorActivator,
                                       IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
                                       List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, RandomVoiceComponent randomVoiceComponent)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
                    wildIcons, wildEnumerator)
        {
            _randomVoiceComponent = randomVoiceComponent;
        }

        protected override AbstractIntervalAction BuildAnimationBeforeLinesPlay()
        {
            // Whatever the voice component returns is used as the pre-lines animation.
            return _randomVoiceComponent.GetRandomVoiceAction();
        }
    }
}
