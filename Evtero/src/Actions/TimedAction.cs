namespace Evtero.Actions
{
    /// <summary>
    /// Runs an action for exactly the given time: a longer action is ended when the time is up, a
    /// shorter one is waited for.
    /// </summary>
    public class TimedAction : AbstractIntervalAction
    {
        private readonly AbstractIntervalAction _action;

        public TimedAction(AbstractIntervalAction action, float duration)
        {
            _action = action;
            Duration = duration;
        }

        public override void Begin()
        {
            base.Begin();
            _action.Begin();
        }

        public override void End()
        {
            if (!IsDone)
            {
                _action.End();
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            if (_action.IsDone)
            {
                return;
            }
            if (elapsedtime >= Duration)
            {
                _action.End();
            }
            else
            {
                _action.Step(lastupdatetime);
            }
        }
    }
}
