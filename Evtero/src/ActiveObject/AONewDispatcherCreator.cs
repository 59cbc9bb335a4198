/*
 * Hands dispatchers out from the shared AODispatcherPool and returns them to that pool on release.
 */
namespace Evtero.ActiveObject
{
	public class AONewDispatcherCreator : IAODispatcherCreator
	{
		public IActiveObjectDispatcher CreateAODispatcher ()
		{
			return AODispatcherPool.CreateDispatcher ();
		}

		public void ReleaseAODispatcher (IActiveObjectDispatcher dispatcher)
		{
			AODispatcherPool.ReleaseDispatcher (dispatcher);
		}
	}
}
