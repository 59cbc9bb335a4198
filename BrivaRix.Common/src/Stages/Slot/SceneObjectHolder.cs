/*
 * Wraps a scene object for navigation: a back press raises OnClose when anyone has subscribed, and
 * is always reported as handled by returning true.
 */
using Evtero.Scene;
using Slots.Common.Navigation;

namespace BrivaRix.Common.Stages.Slot
{
	public class SceneObjectHolder : ISceneObjectHolder, INavigationBackSupport
	{
		public SceneObject SceneObject { get; private set; }

		public event System.Action OnClose;

		public SceneObjectHolder(SceneObject scene)
		{
			SceneObject = scene;
		}

		public bool OnNavigateBack()
		{
			if (OnClose != null)
				OnClose();

			return true;
		}
	}
}
