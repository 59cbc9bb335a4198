using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Evtero.Actions
{
    /// <summary>
    /// Runs its actions one after another, each once the one before it is done. Ending it early
    /// ends the running action and begins and ends every later one, so all reach their final state.
    /// </summary>
    public class SequenceAction : AbstractIntervalAction
    {
        private readonly List<AbstractIntervalAction> _actions;
        private readonly bool _chained;
        private int _index;
        private float? _duration;

        public SequenceAction(params AbstractIntervalAction[] actions)
            : this((IEnumerable<AbstractIntervalAction>)actions)
        {
        }

        public SequenceAction(IEnumerable<AbstractIntervalAction> actions)
            : this(actions, false)
        {
        }

        /// <summary>
        /// A chained sequence hands the rest of a step on to the next action in the same step, so
        /// zero-length actions cost no frame and later actions keep exact time. Otherwise the next
        /// action is begun in the step that finished the one before it and stepped from the next.
        /// </summary>
        public SequenceAction(IEnumerable<AbstractIntervalAction> actions, bool chained)
        {
            _actions = new List<AbstractIntervalAction>(actions);
            _chained = chained;
        }

        /// <summary>
        /// Each action with the time, from the start of the sequence, at which it begins when all
        /// run for their Duration.
        /// </summary>
        public ReadOnlyCollection<Tuple<float, AbstractIntervalAction>> ChildActions
        {
            get
            {
                var list = new List<Tuple<float, AbstractIntervalAction>>(_actions.Count);
                float start = 0;
                foreach (var action in _actions)
                {
                    list.Add(Tuple.Create(start, action));
                    start += action.Duration;
                }
                return list.AsReadOnly();
            }
        }

        /// <summary>
        /// The sum of the actions' durations unless set; negative (endless) when one is.
        /// </summary>
        public override float Duration
        {
            get
            {
                if (_duration.HasValue)
                {
                    return _duration.Value;
                }
                float sum = 0;
                foreach (var action in _actions)
                {
                    var duration = action.Duration;
                    if (duration < 0)
                    {
                        return duration;
                    }
                    sum += duration;
                }
                return sum;
            }
            set { _duration = value; }
        }

        public override void Begin()
        {
            _index = 0;
            base.Begin();
            if (_actions.Count > 0)
            {
                _actions[0].Begin();
            }
        }

        public override void End()
        {
            if (!IsDone)
            {
                if (_index < _actions.Count)
                {
                    _actions[_index].End();
                }
                for (var i = _index + 1; i < _actions.Count; i++)
                {
                    _actions[i].Begin();
                    _actions[i].End();
                }
                _index = _actions.Count;
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            if (_index >= _actions.Count)
            {
                return;
            }
            var action = _actions[_index];
            action.Step(lastupdatetime);
            while (action.IsDone)
            {
                _index++;
                if (_index >= _actions.Count)
                {
                    return;
                }
                // Time the finished action did not use, at most this step's.
                var rest = action.Duration >= 0
                    ? Math.Min(lastupdatetime, Math.Max(0, action.ElapsedTime - action.Duration))
                    : 0;
                action = _actions[_index];
                action.Begin();
                if (!_chained)
                {
                    return;
                }
                action.Step(rest);
                lastupdatetime = rest;
            }
        }

        protected override bool Finished()
        {
            return _index >= _actions.Count;
        }
    }
}
