/*
 * Registers the Slot72 ways plan builder in the machine environment: ProcessEnvironment builds it
 * from the environment's engine, line model, renderer, animation name and activators, plus the
 * wild icons and wild enumerator from _graphicsSlotParams and the mini-game indexes held by the
 * base component.
 */
using System.Collections.Generic;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot72
{
    class Slot72NWaysActionPlanBuilderComponent : Plugin.Common.Slot.EnvironmentComponents.NWaysActionPlanBuilderComponent
    {
        /// <summary>
        /// The indexes go to the base; ProcessEnvironment reads them back as _miniGameIndexes.
        /// </summary>
        public Slot72NWaysActionPlanBuilderComponent(List<int> miniGameIndexes)
            : base(miniGameIndexes)
        {
        }

        /// <summary>
        /// Replaces the base plan builder with the Slot72 one, so wild and scatter animations use
        /// the Slot72 rules.
        /// </summary>
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Assigning the property replaces any builder the environment already held.
            environment.AbstractActionPlanBuilder = new Slot72NWaysActionPlanBuilder(environment.ReelEngine,
                                               environment.LineModel,
                                               environment.LineRenderObject,
                                               environment.AnimationName,
                                               environment.AnticipatorActivator,
                                               environment.WildActivator,
                                               environment.FeatureActivator,
                                               _graphicsSlotParams.WildIcons,
                                                _graphicsSlotParams.WildEnumerator,
                                                _miniGameIndexes);
        }
    }
}
