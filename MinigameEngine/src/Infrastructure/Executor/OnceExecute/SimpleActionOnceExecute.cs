using System;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Calls a plain method; it takes no time, so it is done as soon as it has run.
	/// </summary>
	public class SimpleActionOnceExecute : BaseOnceExecute
	{
		private readonly Action _action;

		public SimpleActionOnceExecute(Action action, bool isInitial)
			: base(isInitial)
		{
			_action = action;
		}

		public override void Start()
		{
			_action();
			RaiseDoneEvent();
		}

		public override void Dispose()
		{
		}
	}
}
