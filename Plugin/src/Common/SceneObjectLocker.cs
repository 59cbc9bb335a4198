/*
 * Counts nested locks on one scene object: each Lock deactivates it, and only the Release that
 * brings the count back to zero reactivates it, with the count clamped at zero.
 */
using Evtero.Scene;

namespace Plugin.Common
{
	public class SceneObjectLocker
	{
		private readonly SceneObject _slotSceneObject;
		private int _lockCounter;

		public SceneObjectLocker(SceneObject slotSceneObject)
		{
			_slotSceneObject = slotSceneObject;
		}

		public void Lock()
		{
			_lockCounter++;
			_slotSceneObject.Active = false;
		}

		public void Release()
		{
			_lockCounter--;
			if (_lockCounter <= 0)
			{
				_lockCounter = 0;
				_slotSceneObject.Active = true;
			}
		}
	}
}
