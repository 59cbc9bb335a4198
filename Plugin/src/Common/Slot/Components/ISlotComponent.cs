/*
 * Slot component lifecycle: it receives the environment and the game scene, then has paired
 * Load/Unload, Initialize/Deinitialize and Subscribe/Unsubscribe hooks.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using Evtero.Scene;

namespace Plugin.Common.Slot.Components
{
	public interface ISlotComponent
	{
		void SetGameEnvironment(MachineEnvironment environment);
		void OnGameSceneLoaded(SceneObject scene);

		void Load(Slot.LoadContext context);
		void Unload(Slot.LoadContext context);
		void Initialize();
		void Deinitialize();
		void Subscribe();
		void Unsubscribe();
	}
}
