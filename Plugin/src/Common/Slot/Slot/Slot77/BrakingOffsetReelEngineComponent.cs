/*
 * Environment component that installs a BrakingOffsetReelEngine. The engine is built from the
 * environment's render objects, icon model, reel config and icon enumerator, with the configured
 * offset passed through as the stacked-icon length.
 */
#region Using Directives

using Plugin.Common.Slot.EnvironmentComponents;


#endregion

namespace Plugin.Common.Slot.Slot.Slot77
{
    internal class BrakingOffsetReelEngineComponent : BaseReelEngineComponent
    {
        private readonly int _brakingOffset;

        public BrakingOffsetReelEngineComponent(int brakingOffset)
        {
            _brakingOffset = brakingOffset;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // A negative configured offset wraps when cast to uint.
            environment.ReelEngine = new BrakingOffsetReelEngine(_game, environment.IconRenderObject, environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig,
                                          environment.IconEnumerator, (uint) _brakingOffset);
        }
    }
}
