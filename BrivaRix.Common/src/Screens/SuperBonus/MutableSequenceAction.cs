/*
 * Runs a queue of interval actions one after another as a single interval action, and AddAction
 * can append more while it runs. Only the head of the queue is active: Update steps it, drops it
 * once it is done and begins the next one. Finished reports completion once the queue has drained.
 */
using System.Collections.Generic;
using Evtero.Actions;

namespace BrivaRix.Common.Screens.SuperBonus
{
    public class MutableSequenceAction : AbstractIntervalAction
    {
        private readonly Queue<AbstractIntervalAction> _queue;

        public MutableSequenceAction(params AbstractIntervalAction[] actions)
        {
            _queue = new Queue<AbstractIntervalAction>(actions);
        }

        public void AddAction(AbstractIntervalAction action)
        {
            _queue.Enqueue(action);
        }

        public override void Begin()
        {
            base.Begin();
            // Begin needs at least one queued action, because Peek on an empty Queue throws
            // InvalidOperationException.
            _queue.Peek().Begin();
        }

        public override void End()
        {
            // If the sequence is cut short, the current action is ended. Each remaining action is
            // then begun and ended in turn, so each still runs its start and its end.
            if (!IsDone)
            {
                (_queue.Dequeue()).End();

                while (_queue.Count > 0)
                {
                    var action = _queue.Dequeue();
                    action.Begin();
                    action.End();
                }
            }
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            if (_queue.Count > 0)
            {
                var action = _queue.Peek();
                action.Step(lastupdatetime);
                // The loop also moves past any action that reports done right after Begin. An
                // action that is not done gets its first Step on the next Update.
                while (action.IsDone)
                {
                    _queue.Dequeue();
                    if (_queue.Count <= 0)
                    {
                        break;
                    }
                    action = _queue.Peek();
                    action.Begin();
                }
            }
        }

        protected override bool Finished()
        {
            return _queue.Count == 0 || (_queue.Count == 1 && _queue.Peek().IsDone);
        }
    }
}
