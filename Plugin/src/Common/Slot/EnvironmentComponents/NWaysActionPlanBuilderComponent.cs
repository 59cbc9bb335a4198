/*
 * Installs an NWaysActionPlanBuilder as the environment's action plan builder. The engine, line
 * model, line renderer, animation name and activators come from the environment. The wild icons
 * and wild enumerator come from the graphics parameters, and the mini-game indexes are the ones
 * given to the constructor.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame;


namespace Plugin.Common.Slot.EnvironmentComponents
{
    internal class NWaysActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        #region Fields

        protected  List<int> _miniGameIndexes;

        #endregion Fields

        #region Constructors

        public NWaysActionPlanBuilderComponent(List<int> miniGameIndexes)
        {
            _miniGameIndexes = miniGameIndexes;
        }

        #endregion Constructors

        #region Methods

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // These environment values are read now, so the components that set them, such as the
            // line renderer, need to be processed before this one.
            environment.AbstractActionPlanBuilder = new NWaysActionPlanBuilder(environment.ReelEngine,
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

        #endregion Methods
    }
}
