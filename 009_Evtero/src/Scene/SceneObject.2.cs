using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Events;
using Evtero.States;

namespace Evtero.Scene
{
    /// <summary>
    /// State machine and named actions of a scene object. A state machine event is named after the
    /// state it leads to, so a state's duration is the duration of its enter action.
    /// </summary>
    public partial class SceneObject
    {
        public void PostStateMachineEvent(FastString name)
        {
            if (StateMachine != null)
            {
                StateMachine.PostEvent(new ParamEvent<FastString>(name));
            }
        }

        /// <summary>
        /// Posts the event named after the value (its name as written in the enum).
        /// </summary>
        public void PostStateMachineEvent(System.Enum name)
        {
            PostStateMachineEvent(new FastString(name.ToString()));
        }

        /// <summary>
        /// Posts the event; the task ends when the enter action of the state of that name is done,
        /// or at once when there is no such state or it has no enter action.
        /// </summary>
        public Task PostStateMachineEventAsync(FastString name)
        {
            var state = StateMachine != null ? StateMachine.FindStateById(name) : null;
            if (state == null || state.EnterAction == null)
            {
                PostStateMachineEvent(name);
                return Task.CompletedTask;
            }
            var completion = new TaskCompletionSource<bool>();
            var action = state.EnterAction;
            System.Action onDone = null;
            onDone = () =>
            {
                action.Done -= onDone;
                completion.TrySetResult(true);
            };
            action.Done += onDone;
            PostStateMachineEvent(name);
            return completion.Task;
        }

        /// <summary>
        /// An action that posts the event when it begins and lasts as long as the state's enter
        /// action, plus the given extra milliseconds.
        /// </summary>
        public AbstractIntervalAction PostStateMachineEventAndWait(FastString name)
        {
            return PostStateMachineEventAndWait(name, 0);
        }

        public AbstractIntervalAction PostStateMachineEventAndWait(FastString name, float extraTime)
        {
            return new StateMachineEventAction(this, name, extraTime);
        }

        /// <summary>
        /// Duration in milliseconds of the enter action of the state of that name; 0 when there is
        /// none.
        /// </summary>
        public float FindStateDuration(FastString name)
        {
            var state = StateMachine != null ? StateMachine.FindStateById(name) : null;
            return state != null && state.EnterAction != null ? state.EnterAction.Duration : 0;
        }

        /// <summary>
        /// The action of that name of this object; null when there is none.
        /// </summary>
        public AbstractIntervalAction GetAction(FastString name)
        {
            AbstractIntervalAction action;
            return Actions.TryGetValue(name, out action) ? action : null;
        }

        /// <summary>
        /// The actions of that name of this object and of every object below it, run together.
        /// </summary>
        public ParallelAction CollectParallelAction(FastString name)
        {
            var actions = new List<AbstractIntervalAction>();
            CollectActions(name, actions);
            return new ParallelAction(actions);
        }

        private void CollectActions(FastString name, List<AbstractIntervalAction> result)
        {
            AbstractIntervalAction action;
            if (Actions.TryGetValue(name, out action))
            {
                result.Add(action);
            }
            foreach (var child in Children())
            {
                child.CollectActions(name, result);
            }
        }

        private sealed class StateMachineEventAction : AbstractIntervalAction
        {
            private readonly SceneObject _target;
            private readonly FastString _name;
            private readonly float _extraTime;

            public StateMachineEventAction(SceneObject target, FastString name, float extraTime)
            {
                _target = target;
                _name = name;
                _extraTime = extraTime;
                Duration = target.FindStateDuration(name) + extraTime;
            }

            public override void Begin()
            {
                // The state machine may have changed since the action was made.
                Duration = _target.FindStateDuration(_name) + _extraTime;
                base.Begin();
                _target.PostStateMachineEvent(_name);
            }

            protected override void Update(float elapsedtime, float lastupdatetime)
            {
            }
        }
    }
}
