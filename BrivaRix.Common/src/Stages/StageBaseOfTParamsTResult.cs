namespace BrivaRix.Common.Stages
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Base abstract class for all stages.
    /// </summary>
    /// <typeparam name="TParams">Stage parameters type</typeparam>
    /// <typeparam name="TResult">Stage result type</typeparam>
    public abstract class StageBase<TParams, TResult> : StageBase
        where TParams : StageParamsBase
        where TResult : StageResultBase
    {
        /// <summary>
        /// Completion source that returns Result of the Stage
        /// </summary>
        protected TaskCompletionSource<TResult> StageCompletionSource;

        /// <summary>
        /// Preload action is run before loading and could help to preload future stage
        /// </summary>
        public virtual async Task PreLoad(TParams parameters)
        {
            // do nothing at this level
        }

        // parameters for the Substage passed from OutOfSchema parent. Stored in ISubStage.
        protected TParams Parameters { get; private set; }

        //  Additional properties passed from OutOfSchema parent. Currently unused. Stored in ISubStage.
        protected Dictionary<string, object> Properties { get; set; }
        
        /// <summary>
        /// Parameters and Properties are assigned before Load, so OnLoad can read them.
        /// </summary>
        public void Load(TParams parameters, Dictionary<string, object> properties)
        {
            this.Parameters = parameters;
            this.Properties = properties;
            this.Load();
        }

        // Stage's own logic, started by Run.
        protected abstract void OnRun();

        /// <summary>
        /// Start stage's inherited logic. Sets StageCompletionSource.
        /// </summary>
        /// <returns>Stage result</returns>
        public Task<TResult> Run()
        {
            // Each Run creates a new source. CompleteStage and CancelStage need Run to have been
            // called, because before that the source is null.
            StageCompletionSource = new TaskCompletionSource<TResult>();
            // OnRun may return while its work is still pending. The returned task completes only
            // through CompleteStage or CancelStage.
            OnRun();
            return this.StageCompletionSource.Task;
        }

        public override void CancelStage()
        {
            // Uses the Try variant, so cancelling a stage that already has an outcome is ignored
            // and the first outcome wins.
            StageCompletionSource.TrySetCanceled();
        }

        /// <summary>
        /// Returns true, if stage was completed
        /// </summary>
        public override bool IsCompleted
        {
            get
            {
                // A stage that has not been run yet counts as not completed.
                if (StageCompletionSource == null)
                {
                    return false;
                }

                return StageCompletionSource.Task.IsCompleted;
            }
        }

        protected void CompleteStage(TResult result)
        {
            // Ignored if the stage was already completed or cancelled.
            StageCompletionSource.TrySetResult(result);
        }
    }
}
