/*
 * Begins every child together, forwards each scaled step to the children still running, and
 * finishes when the last child is done rather than by its own Duration.
 */
using System.Collections.Generic;

namespace Evtero.Actions
{
    /// <summary>
    /// Runs its actions side by side and is done when all of them are.
    /// </summary>
    public class ParallelAction : AbstractIntervalAction
    {
        private readonly List<AbstractIntervalAction> _actions;
        /// <summary>
        /// Null until Duration is set; after that, the set value is returned instead of one derived
        /// from the children.
        /// </summary>
        private float? _duration;

        public ParallelAction(params AbstractIntervalAction[] actions)
            : this((IEnumerable<AbstractIntervalAction>)actions)
        {
        }

        public ParallelAction(IEnumerable<AbstractIntervalAction> actions)
        {
            _actions = new List<AbstractIntervalAction>(actions);
        }

        /// <summary>
        /// The longest of the actions' durations unless set; negative (endless) when one is.
        /// </summary>
        public override float Duration
        {
            get
            {
                if (_duration.HasValue)
                {
                    return _duration.Value;
                }
                // Children of 200 and 500 give 500, children of 200 and -1 give -1, and no
                // children give 0.
                float max = 0;
                foreach (var action in _actions)
                {
                    var duration = action.Duration;
                    if (duration < 0)
                    {
                        return duration;
                    }
                    if (duration > max)
                    {
                        max = duration;
                    }
                }
                return max;
            }
            set { _duration = value; }
        }

        public override void Begin()
        {
            // Base goes first, so Elapsed is reset and Beginning fires before any child begins.
            base.Begin();
            foreach (var action in _actions)
            {
                action.Begin();
            }
        }

        public override void End()
        {
            if (!IsDone)
            {
                // Each child's End fires its own Done and sets its final state, such as an
                // interpolation jumping to its end value.
                foreach (var action in _actions)
                {
                    action.End();
                }
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            foreach (var action in _actions)
            {
                if (!action.IsDone)
                {
                    // Children receive the step already multiplied by this action's TimeScale and
                    // apply their own on top.
                    action.Step(lastupdatetime);
                }
            }
        }

        protected override bool Finished()
        {
            // A set Duration does not end the group, and an empty group finishes on its first
            // step.
            foreach (var action in _actions)
            {
                if (!action.IsDone)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
