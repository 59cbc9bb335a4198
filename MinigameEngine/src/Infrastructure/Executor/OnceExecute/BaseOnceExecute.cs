/*
 * Base of the step executors. The initial flag is fixed at construction, and subclasses call
 * RaiseDoneEvent to report their end.
 */
using System;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Holds the initial flag and raises Done.
	/// </summary>
	public abstract class BaseOnceExecute : IOnceExecute
	{
		protected BaseOnceExecute(bool isInitial)
		{
			IsInitial = isInitial;
		}

		public event EventHandler Done;

		public bool IsInitial { get; private set; }

		public abstract void Start();

		public abstract void Dispose();

		protected void RaiseDoneEvent()
		{
			// The local copy stays callable even if a handler unsubscribes meanwhile.
			var handler = Done;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
