/*
 * Installs a MagicShowReelEngine as the environment's reel engine, built from the environment's
 * render objects, icon model, reel config and icon enumerator. Components that cast ReelEngine to
 * MagicShowReelEngine depend on this.
 */
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot83
{
  internal class MagicShowReelEngineComponent : BaseReelEngineComponent
  {
    public override void ProcessEnvironment(MachineEnvironment environment)
    {
      environment.ReelEngine = new MagicShowReelEngine(_game,
        environment.IconRenderObject,
        environment.AnimIconRenderObject,
        environment.IconModel,
        environment.ReelConfig,
        environment.IconEnumerator);
    }
  }
}
