using System;
using System.Collections.Generic;

namespace Evtero.States
{
    /// <summary>
    /// A state that may hold child states. Entering it also enters its InitialState. Finished is
    /// raised when the state is done: for a state with children, when one of its FinalState
    /// children is entered; for one without, when its EnterAction is done (at once when it has
    /// none).
    /// </summary>
    public class State : AbstractState
    {
        public event Action Finished;

        public State()
        {
        }

        public State(State parent) : base(parent)
        {
        }

        public IList<AbstractState> Children
        {
            get { return _children; }
        }

        public AbstractState InitialState { get; set; }

        public void AddChild(AbstractState state)
        {
            state.Parent = this;
            _children.Add(state);
        }

        internal override void EnterActionDone()
        {
            if (_children.Count == 0)
            {
                OnFinished();
            }
        }

        internal void OnFinished()
        {
            var handler = Finished;
            if (handler != null)
            {
                handler();
            }
        }

        readonly List<AbstractState> _children = new List<AbstractState>();
    }
}
