/*
 * Sets the environment's reel engine to a Slot84FreeFallReelsEngine. It is built from the game,
 * the icon renderers, the icon model, the reel config and the icon enumerator.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot84
{

    internal class Slot84FreeFallReelEngineComponent : BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new Slot84FreeFallReelsEngine(_game, environment.IconRenderObject,
                environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig,
                environment.IconEnumerator);
        }
    }
}
