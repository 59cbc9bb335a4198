/*
 * Replaces the environment's action plan builder with a SelectiveNWaysActionPlanBuilder.
 * ProcessEnvironment builds it from the environment's reel engine, line model, render object,
 * animation name and activators, from the wild icons and wild enumerator in _graphicsSlotParams,
 * and from the two icon lists given to the constructor. Any builder already set on the environment
 * is overwritten.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot
{
    internal class SelectiveNWaysComponent : BaseActionPlanBuilderComponent
    {
        List<int> _exceptIconsFromLines;
        List<int> _miniGameIndexes;

        public SelectiveNWaysComponent(List<int> exceptIconsFromLines, List<int> miniGameIndexes)
        {
            _exceptIconsFromLines = exceptIconsFromLines;
            _miniGameIndexes = miniGameIndexes;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.AbstractActionPlanBuilder =
                new SelectiveNWaysActionPlanBuilder(environment.ReelEngine,
                environment.LineModel,
                environment.LineRenderObject,
                environment.AnimationName,
                environment.AnticipatorActivator,
                environment.WildActivator,
                environment.FeatureActivator,
                _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator,
                _exceptIconsFromLines,
                _miniGameIndexes);
        }
    }
}
