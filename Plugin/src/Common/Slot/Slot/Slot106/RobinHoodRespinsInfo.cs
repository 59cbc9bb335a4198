/*
 * Posts respin banner states: Show posts respin_1 for any respin above 1 and respin_2_idle
 * otherwise, including 0, and Hide posts hide_1 when skipped and hide_2 when not.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodRespinsInfo
	{
		private readonly SceneObject _info;

		public RobinHoodRespinsInfo(SceneObject scene)
		{
			_info = scene.FindById<SceneObject>((FastString)"respin_feature");
		}

		public void Show(int respin)
		{
			_info.PostStateMachineEvent((respin > 1) ? "respin_1" : "respin_2_idle");
		}

		public void Hide(bool skipped)
		{
			_info.PostStateMachineEvent(skipped ? "hide_1" : "hide_2");
		}
	}
}
