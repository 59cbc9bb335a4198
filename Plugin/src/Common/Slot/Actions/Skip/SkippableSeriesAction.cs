/*
 * Runs a list of child actions one at a time and lets the whole series be cut short. Begin starts
 * the first child. Update steps the current child and moves past finished ones. An early End ends
 * the current child and skips, or instantly runs, every later one. The series counts as finished
 * once the last child is done.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Evtero.Actions;

namespace Plugin.Common.Slot.Actions.Skip
{
    public class SkippableSeriesAction : AbstractIntervalAction
    {
        private readonly IList<AbstractIntervalAction> _actions;
        private int _index;

        public SkippableSeriesAction(IList<AbstractIntervalAction> actions)
        {
            _index = 0;
            _actions = actions;
        }

        public SkippableSeriesAction(params AbstractIntervalAction[] actions)
            : this((IList<AbstractIntervalAction>)actions)
        {
        }

        public ReadOnlyCollection<AbstractIntervalAction> ChildActions
        {
            get
            {
                return new ReadOnlyCollection<AbstractIntervalAction>(_actions);
            }
        }

        public override void Begin()
        {
            base.Begin();
            _index = 0;
            // Needs at least one child, because an empty list makes this index throw.
            _actions[_index].Begin();
        }

        public override void End()
        {
            if (!IsDone)
            {
                _actions[_index].End();
                // Example: with children A, B, C and End called while B runs, B is ended. C is
                // skipped if it is an ISkippableAction, otherwise begun and ended at once.
                for (var i = _index + 1; i < _actions.Count; ++i)
                {
                    var action = _actions[i];
                    var skippableAction = action as ISkippableAction;
                    if (skippableAction != null)
                    {
                        skippableAction.Skip();
                    }
                    else
                    {
                        action.Begin();
                        action.End();
                    }
                }
                // Pointing at the last child lets Finished report done, as long as that child is
                // done.
                _index = _actions.Count - 1;
            }

            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            var action = _actions[_index];
            action.Step(lastupdatetime);

            // Children begun here are not stepped until the next Update, and a child that is
            // already done right after Begin is passed over in this same loop.
            while (action.IsDone && _index < (_actions.Count - 1))
            {
                ++_index;
                action = _actions[_index];
                action.Begin();
            }
        }

        protected override bool Finished()
        {
            return _index == (_actions.Count - 1) && _actions[_index].IsDone;
        }
    }
}
