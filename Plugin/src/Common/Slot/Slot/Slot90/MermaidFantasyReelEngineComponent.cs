/*
 * Installs a MermaidFantasyReelEngine built from the game, the icon render objects, the icon
 * model, the reel config and the environment's icon enumerator, so that enumerator must already be
 * set.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasyReelEngineComponent : BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new MermaidFantasyReelEngine(_game, environment.IconRenderObject,
                environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig, environment.IconEnumerator);

        }
    }
}
