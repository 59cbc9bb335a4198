/*
 * Creates the environment's action plan builder by reflection. Load keeps the slot params, and
 * ProcessEnvironment passes nine environment and params values to a TBuilder constructor; the
 * non-generic subclass fixes TBuilder to BaseActionPlanBuilder.
 */
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    class BaseActionPlanBuilderComponent<TBuilder> : EnvironmentComponent where TBuilder : BaseActionPlanBuilder
    {
        protected IGraphicsSlotParams _graphicsSlotParams;

        public override void Load(Slot.LoadContext context)
        {
            _graphicsSlotParams = context.SlotParams;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            var type = typeof(TBuilder);
            if (type != null)
            {
                // The order must match the TBuilder constructor's parameters, since
                // Activator.CreateInstance picks a constructor from these arguments and throws
                // when none fits; CustomBonusActionPlanBuilder, whose constructor takes a tenth
                // argument, is built by CustomBonusActionPlanBuilderComponent instead.
                var args = new object[]
                {
                    environment.ReelEngine, 
                    environment.LineModel, 
                    environment.LineRenderObject, 
                    environment.AnimationName, 
                    environment.AnticipatorActivator,
                    environment.WildActivator, 
                    environment.FeatureActivator,
                    _graphicsSlotParams.WildIcons,
                    _graphicsSlotParams.WildEnumerator
                };

                environment.AbstractActionPlanBuilder = System.Activator.CreateInstance(type, args) as TBuilder;
            }
        }
    }

    class BaseActionPlanBuilderComponent : BaseActionPlanBuilderComponent<BaseActionPlanBuilder>
    {
    }
}
