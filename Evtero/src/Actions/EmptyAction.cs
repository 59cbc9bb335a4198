namespace Evtero.Actions
{
    /// <summary>
    /// Does nothing for its Duration; a negative Duration waits until the action is ended.
    /// </summary>
    public class EmptyAction : AbstractIntervalAction
    {
        public EmptyAction()
        {
        }

        public EmptyAction(float duration)
        {
            Duration = duration;
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
        }
    }
}
