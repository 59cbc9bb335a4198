/*
 * Installs a RhinoReelEngine on the environment, built from its render objects, icon model, reel
 * config, icon enumerator and slot state, so the engine can check for regular free spins.
 */
#region Using Directives

using Plugin.Common.Slot.EnvironmentComponents;

#endregion

namespace Plugin.Common.Slot.Slot.Slot79
{
    internal class RhinoReelEngineComponent : BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new RhinoReelEngine(_game, environment.IconRenderObject, environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig,
                                          environment.IconEnumerator, environment.SlotState);
        }
    }
}
