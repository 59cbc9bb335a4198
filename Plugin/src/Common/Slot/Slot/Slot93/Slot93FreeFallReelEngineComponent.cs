/*
 * Places a Slot93FreeFallReelsEngine in the environment, built from its renderers, icon model,
 * reel config and icon enumerator, for the action plan builder to use.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using Plugin.Common.Slot.EnvironmentComponents;

    internal class Slot93FreeFallReelEngineComponent : BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new Slot93FreeFallReelsEngine(
                this._game, 
                environment.IconRenderObject, 
                environment.AnimIconRenderObject, 
                environment.IconModel, 
                environment.ReelConfig, 
                environment.IconEnumerator);
        }
    }
}
