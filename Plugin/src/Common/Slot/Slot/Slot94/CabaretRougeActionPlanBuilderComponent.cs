/*
 * Creates this slot's action plan builder, installs it in the machine environment, and relays
 * respin events to it. Start and End set and clear IsRespins, and Skip raises IsSkip only while
 * respins are on. ProcessEnvironment has to run before any of these events arrive, because the
 * handlers use the builder it creates.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot94
{
    internal class CabaretRougeActionPlanBuilderComponent : BaseActionPlanBuilderComponent,
        IListener<CabaretRougeRespins.Start>, IListener<CabaretRougeRespins.End>,
        IListener<CabaretRougeRespins.Skip>
    {
        #region Private fields

        private CabaretRougeActionPlanBuilder _actionPlanBuilder;
        #endregion

        #region Overriden members

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _actionPlanBuilder = new CabaretRougeActionPlanBuilder(environment.ReelEngine,
                environment.LineModel, environment.LineRenderObject, environment.AnimationName,
                environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator,
                _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, MachineEnvironment.EventAggregator);
            environment.AbstractActionPlanBuilder = _actionPlanBuilder;
        }

        public override void Subscribe()
        {
            // Registers for all three respin messages; Unsubscribe removes the registration.
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }
        #endregion

        #region IListener implementation

        public void Handle(CabaretRougeRespins.Start message)
        {
            _actionPlanBuilder.IsRespins = true;
        }

        public void Handle(CabaretRougeRespins.End message)
        {
            _actionPlanBuilder.IsRespins = false;
        }

        public void Handle(CabaretRougeRespins.Skip message)
        {
            // A skip outside respins is dropped; during respins it cancels the automatic
            // SpinPressed at the end of the current win sequence.
            if (_actionPlanBuilder.IsRespins)
            {
                _actionPlanBuilder.IsSkip = true;
            }
        }
        #endregion
    }
}
