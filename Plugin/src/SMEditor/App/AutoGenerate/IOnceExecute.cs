/*
 * Declares a disposable task that is started and raises a Done event.
 */
using System;

namespace SMEditor.App.AutoGenerate
{
	public interface IOnceExecute : IDisposable
	{
		event EventHandler Done;
		bool IsInitial { get; }
		void Start();
	}
}
