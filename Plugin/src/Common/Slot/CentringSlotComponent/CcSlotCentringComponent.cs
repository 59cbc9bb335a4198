/*
 * Centres the slot scene's root, found by breadth-first search for the id SlotSceneRootId, within
 * the game via Utils.CenterScene.
 */
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.CentringSlotComponent
{
    internal class CcSlotCentringComponent : EnvironmentComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            Utils.CenterScene(environment.SlotScene.BFSearch<SceneObject>("SlotSceneRootId"), environment.Game);
        }
    }
}
