namespace Evtero.Actions
{
    /// <summary>
    /// An action that runs over time, in milliseconds. By default it is done once Elapsed reaches
    /// Duration; a negative Duration never finishes by time.
    /// </summary>
    public abstract class AbstractIntervalAction : AbstractAction
    {
        public virtual float Duration { get; set; }

        /// <summary>
        /// Time stepped since Begin.
        /// </summary>
        protected float Elapsed { get; private set; }

        public float ElapsedTime
        {
            get { return Elapsed; }
        }

        /// <summary>
        /// How fast the action runs: each step's time is multiplied by it (1 by default).
        /// </summary>
        public float TimeScale { get; set; } = 1f;

        public AbstractIntervalAction WithDuration(float duration)
        {
            Duration = duration;
            return this;
        }

        public override void Begin()
        {
            Elapsed = 0;
            base.Begin();
        }

        public override void Step(float elapsedTime)
        {
            if (IsDone)
            {
                return;
            }
            elapsedTime *= TimeScale;
            Elapsed += elapsedTime;
            Update(Elapsed, elapsedTime);
            // Update may already have ended the action.
            if (!IsDone && Finished())
            {
                Complete();
            }
        }

        /// <param name="elapsedtime">Time since Begin.</param>
        /// <param name="lastupdatetime">Time since the previous step.</param>
        protected abstract void Update(float elapsedtime, float lastupdatetime);

        protected virtual bool Finished()
        {
            return Duration >= 0 && Elapsed >= Duration;
        }
    }
}
