/*
 * Base for stage transitions. Subclasses declare which source and destination stage types they
 * match. StageManager calls OnPrepareTransition before the old stage unloads and OnTransition
 * after the new stage is current; both do nothing by default.
 */
namespace BrivaRix.Common.Stages.Transitions.Manager
{
    public abstract class TransitionBase
    {
        public abstract TransitionStageInfo StageFrom { get; }

        public abstract TransitionStageInfo StageTo { get; }

        public virtual void OnPrepareTransition(IStage fromStage, IStage toStage)
        {
        }

        public virtual void OnTransition(IStage fromStage, IStage toStage)
        {
        }

        public virtual bool IsModal
        {
            get { return false; }
        }

        /// <summary>
        /// Each helper call starts a new TransitionStageInfo, so callers can chain further Stage or
        /// Ignore calls onto it.
        /// </summary>
        protected TransitionStageInfo Stage<T>() where T:StageBase
        {
            return new TransitionStageInfo().Stage<T>();
        }

        protected TransitionStageInfo Anywhere()
        {
            return new TransitionStageInfo().Anywhere();
        }
    }
}
