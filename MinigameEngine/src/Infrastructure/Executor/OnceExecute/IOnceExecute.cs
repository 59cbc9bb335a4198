using System;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// One run of a state change, action, property change or sound; raises Done when finished.
	/// </summary>
	public interface IOnceExecute : IDisposable
	{
		event EventHandler Done;

		/// <summary>
		/// True for the executors a step waits for before the next step begins.
		/// </summary>
		bool IsInitial { get; }

		void Start();
	}
}
