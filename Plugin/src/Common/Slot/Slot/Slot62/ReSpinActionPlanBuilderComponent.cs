/*
 * Installs a ReSpinActionPlanBuilder as the environment's action plan builder and unloads it on
 * unsubscribe. Load must run before ProcessEnvironment, because the builder takes the response
 * wrapper stored by Load and reads the game response in its constructor.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot62
{
    internal class ReSpinActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private ResponseWrapper _responseWrapper;
        private int _maxReSpinsQuantity;
        private GameEnvironment _environment;

        public ReSpinActionPlanBuilderComponent(int maxReSpinsQuantity)
        {
            _maxReSpinsQuantity = maxReSpinsQuantity;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _environment = environment;
            environment.AbstractActionPlanBuilder = new ReSpinActionPlanBuilder(environment.EventAggregator, environment.ReelEngine, environment.LineModel, environment.LineRenderObject, environment.AnimationName, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, _responseWrapper, _maxReSpinsQuantity);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        public override void Unsubscribe()
        {
            // Only a builder of this type is unloaded, which removes its auto-spin listener. A
            // builder of another type assigned later is left alone.
            if (_environment != null && _environment.AbstractActionPlanBuilder != null)
            {
                var builder = _environment.AbstractActionPlanBuilder as ReSpinActionPlanBuilder;
                if (builder != null)
                    builder.Unload();
            }
            _environment = null;
            base.Unsubscribe();
        }
    }
}
