using Evtero.States;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// A state change tied to a current state: the element goes to the new state only when it is
	/// in the given state; otherwise the step is done at once.
	/// </summary>
	public class StateFromOnceExecute : StateOnceExecute
	{
		private readonly State _fromState;

		public StateFromOnceExecute(StateMachine machine, State state, State fromState, bool loop, bool isInitial, int iterations = 1)
			: base(machine, state, loop, isInitial, iterations)
		{
			_fromState = fromState;
		}

		protected override void Enter()
		{
			if (Machine.ActiveStates.Contains(_fromState))
			{
				base.Enter();
				return;
			}

			Dispose();
			if (IsInitial)
			{
				RaiseDoneEvent();
			}
		}
	}
}
