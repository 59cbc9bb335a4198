/*
 * Installs a MermaidFantasyActionPlanBuilder as the environment's action plan builder. It takes
 * reel and line services from the environment and wild and long icon data from the graphics slot
 * params. The slot scene is captured in Load, so Load must run before ProcessEnvironment, or the
 * builder gets a null scene to search.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasyActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private SceneObject _slotScene;
        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotScene = context.Scene;
        }
       
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.AbstractActionPlanBuilder = new MermaidFantasyActionPlanBuilder(environment.ReelEngine, 
                environment.LineModel,environment.LineRenderObject, environment.AnimationName, environment.AnticipatorActivator, 
                environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator,
                _graphicsSlotParams.LongIcons, _slotScene);
        }


    }
}
