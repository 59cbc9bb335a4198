namespace Evtero.Actions
{
    /// <summary>
    /// Runs an action on the frame pulses of a pulser: Start begins it and steps it with the time
    /// of each pulse until it is done, Stop leaves it where it is, End brings it to its end at once.
    /// </summary>
    public class ActionActivator
    {
        private readonly IFramePulse _framePulse;
        private bool _subscribed;

        public ActionActivator(IFramePulse framePulse)
        {
            _framePulse = framePulse;
        }

        public ActionActivator(IFramePulse framePulse, AbstractAction action)
            : this(framePulse)
        {
            Action = action;
        }

        public AbstractAction Action { get; set; }

        /// <summary>
        /// True from Start until the action is done or the activator is stopped.
        /// </summary>
        public bool Started { get; private set; }

        /// <summary>
        /// While set, pulses do not step the action.
        /// </summary>
        public bool Pause { get; set; }

        /// <summary>
        /// Begins the action (again, when it runs already) and steps it from the next pulse.
        /// </summary>
        public void Start()
        {
            if (Action == null)
            {
                return;
            }
            Started = true;
            if (!_subscribed)
            {
                _framePulse.FramePulsate += OnFramePulsate;
                _subscribed = true;
            }
            Action.Begin();
        }

        public void Stop()
        {
            Started = false;
            if (_subscribed)
            {
                _framePulse.FramePulsate -= OnFramePulsate;
                _subscribed = false;
            }
        }

        /// <summary>
        /// Stops pulsing and ends the action, so its Done handlers run now; a handler may start the
        /// activator again.
        /// </summary>
        public void End()
        {
            var action = Action;
            Stop();
            if (action != null)
            {
                action.End();
            }
        }

        private void OnFramePulsate(float elapsedTime)
        {
            var action = Action;
            if (Pause || action == null)
            {
                return;
            }
            action.Step(elapsedTime);
            // A Done handler may have begun the action again or started another one.
            if (action.IsDone && action == Action)
            {
                Stop();
            }
        }
    }
}
