/*
 * Internal view for a progress panel: it is bound to a scene and environment, set directly with
 * InitProgress, advanced asynchronously with IncrementProgress, switched on or off, and skippable.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ReelsEngine.BaseGame;
using Evtero.Scene;

namespace Plugin.Common.Slot.Components.ProgressPanel
{
	internal interface IProgressPanelView
	{
		void Initialize(SceneObject scene, GameEnvironment gameEnvironment);

		void InitProgress(int value, int size, double coins);
		Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons);

		void SetActive(bool isEnable);

		void Skip();
	}
}
