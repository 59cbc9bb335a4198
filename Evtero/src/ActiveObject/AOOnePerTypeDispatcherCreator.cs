namespace Evtero.ActiveObject
{
	/// <summary>
	/// Every creator of the same T hands out one shared dispatcher, which is never released.
	/// </summary>
	public class AOOnePerTypeDispatcherCreator<T> : IAODispatcherCreator
	{
		public IActiveObjectDispatcher CreateAODispatcher()
		{
			lock (_lock)
			{
				if (_dispatcher == null)
				{
					_dispatcher = AODispatcherPool.CreateDispatcher();
				}
				return _dispatcher;
			}
		}

		public void ReleaseAODispatcher(IActiveObjectDispatcher dispatcher)
		{
		}

		static readonly object _lock = new object();
		static IActiveObjectDispatcher _dispatcher;
	}
}
