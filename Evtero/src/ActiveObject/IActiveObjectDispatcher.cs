using System;

namespace Evtero.ActiveObject
{
	/// <summary>
	/// Runs posted work one item at a time, in the order posted, off the caller's thread.
	/// </summary>
	public interface IActiveObjectDispatcher
	{
		void Post(Action work);
	}
}
