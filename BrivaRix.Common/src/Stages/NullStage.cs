namespace BrivaRix.Common.Stages
{
    using BrivaRix.Common.Screens;

    /// <summary>
    /// Temporary solution before all stages are refactored.
    /// Works only as container for substage. Doesn't contain view.
    /// </summary>
    internal class NullStage : StageBase<StageParamsBase, StageResultBase>
    {
        protected override void OnUnload()
        {
        }

        public override IViewContext Screen
        {
            get { return null; }
        }

        protected override void OnLoad()
        {
        }

        protected override void OnRun()
        {
        }

        /// <summary>
        /// Always reports completed, because this stage has no run logic of its own and only hosts
        /// substages.
        /// </summary>
        public override bool IsCompleted
        {
            get
            {
                return true;
            }
        }
    }
}
