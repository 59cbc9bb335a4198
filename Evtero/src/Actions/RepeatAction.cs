namespace Evtero.Actions
{
    /// <summary>
    /// Runs an action again each time it finishes: a given number of times, or without end when no
    /// count is given. A finished run is begun again in the same step and stepped from the next.
    /// </summary>
    public class RepeatAction : AbstractIntervalAction
    {
        private readonly AbstractIntervalAction _action;
        private readonly int _times;
        private int _count;
        private float? _duration;

        public RepeatAction(AbstractIntervalAction action)
            : this(action, -1)
        {
        }

        public RepeatAction(AbstractIntervalAction action, int times)
        {
            _action = action;
            _times = times;
        }

        public RepeatAction(AbstractIntervalAction action, uint times)
            : this(action, (int)times)
        {
        }

        /// <summary>
        /// All runs together unless set; negative (endless) without a count.
        /// </summary>
        public override float Duration
        {
            get
            {
                if (_duration.HasValue)
                {
                    return _duration.Value;
                }
                return _times < 0 || _action.Duration < 0 ? -1 : _action.Duration * _times;
            }
            set { _duration = value; }
        }

        public override void Begin()
        {
            _count = 0;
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
            _action.Step(lastupdatetime);
            if (_action.IsDone)
            {
                _count++;
                if (_times < 0 || _count < _times)
                {
                    _action.Begin();
                }
            }
        }

        protected override bool Finished()
        {
            return _times >= 0 && _count >= _times;
        }
    }
}
