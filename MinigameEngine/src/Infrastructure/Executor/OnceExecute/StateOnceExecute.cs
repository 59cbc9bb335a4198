using Evtero;
using Evtero.Events;
using Evtero.States;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Moves an element's state machine into one state; done when the state's enter action (or the
	/// state itself) ends. A looping state goes back to the machine's initial state after each run,
	/// and the state is entered as many times as the iterations ask.
	/// </summary>
	public class StateOnceExecute : BaseOnceExecute
	{
		protected readonly StateMachine Machine;
		protected readonly State TargetState;
		private readonly bool _isLoop;
		private readonly int _iterations;
		private int _remaining;

		public StateOnceExecute(StateMachine machine, State state, bool loop, bool isInitial, int iterations = 1)
			: base(isInitial)
		{
			Machine = machine;
			TargetState = state;
			_isLoop = loop;
			_iterations = iterations;
		}

		public override void Start()
		{
			_remaining = _iterations;
			// Repeats and loops follow the state's end even when nobody waits for it.
			if (IsInitial || _isLoop || _iterations > 1)
			{
				Subscribe();
			}
			Enter();
		}

		public override void Dispose()
		{
			Unsubscribe();
		}

		protected virtual void Enter()
		{
			// A state already active is not entered again, so its end is reported at once.
			if (Machine.ActiveStates.Contains(TargetState))
			{
				StateEnded();
			}
			else
			{
				Machine.PostEvent(new ParamEvent<FastString>(TargetState.Id));
			}
		}

		private void StateEnded()
		{
			_remaining--;
			if (_remaining > 0)
			{
				ReturnToInitial();
				Machine.PostEvent(new ParamEvent<FastString>(TargetState.Id));
				return;
			}

			Unsubscribe();
			RaiseDoneEvent();
			if (_isLoop)
			{
				ReturnToInitial();
			}
		}

		private void ReturnToInitial()
		{
			if (Machine.InitialState != null)
			{
				Machine.PostEvent(new ParamEvent<FastString>(Machine.InitialState.Id));
			}
		}

		private void Subscribe()
		{
			Unsubscribe();
			if (TargetState.EnterAction != null)
			{
				TargetState.EnterAction.Done += StateEnded;
			}
			else
			{
				TargetState.Finished += StateEnded;
			}
		}

		private void Unsubscribe()
		{
			if (TargetState.EnterAction != null)
			{
				TargetState.EnterAction.Done -= StateEnded;
			}
			TargetState.Finished -= StateEnded;
		}
	}
}
