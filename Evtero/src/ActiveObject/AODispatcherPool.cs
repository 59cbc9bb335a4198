using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evtero.ActiveObject
{
	/// <summary>
	/// Keeps released dispatchers for reuse.
	/// </summary>
	public static class AODispatcherPool
	{
		public static IActiveObjectDispatcher CreateDispatcher()
		{
			lock (_free)
			{
				if (_free.Count > 0)
				{
					return _free.Pop();
				}
			}
			return new Dispatcher();
		}

		public static void ReleaseDispatcher(IActiveObjectDispatcher dispatcher)
		{
			lock (_free)
			{
				_free.Push(dispatcher);
			}
		}

		/// <summary>
		/// Chains each item after the previous one on the thread pool.
		/// </summary>
		sealed class Dispatcher : IActiveObjectDispatcher
		{
			public void Post(Action work)
			{
				lock (_lock)
				{
					_last = _last.ContinueWith(_ => work(), TaskScheduler.Default);
				}
			}

			readonly object _lock = new object();
			Task _last = Task.CompletedTask;
		}

		static readonly Stack<IActiveObjectDispatcher> _free = new Stack<IActiveObjectDispatcher>();
	}
}
