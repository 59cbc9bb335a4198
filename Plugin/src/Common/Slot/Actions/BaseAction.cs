/*
 * Runs an inner interval action that a subclass builds, passing Begin, End and each update step to
 * it, and counts as finished once that action is done.
 */
using Evtero.Actions;

namespace Plugin.Common.Slot.Actions
{
    public abstract class BaseAction : AbstractIntervalAction
    {
        private AbstractAction _action;

        protected abstract AbstractIntervalAction Build();

        public override void Begin()
        {
            // Build runs on the first Begin only; later Begins restart the same cached action.
            _action = _action ?? Build();
            base.Begin();
            if (_action != null)
            {
                _action.Begin();
            }
        }

        public override void End()
        {
            if (_action != null)
            {
                _action.End();
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            if (_action == null)
                return;
            _action.Step(lastupdatetime);
        }

        protected override bool Finished()
        {
            // A null Build result finishes at once.
            return _action == null || _action.IsDone;
        }
    }
}
