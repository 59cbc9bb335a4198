/*
 * Points the environment's reel config at the animation engine's config before base processing.
 * The cheat placeholder is named after that same engine's icons holder.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.MultiEngine;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerReelsTouchAreaComponent : ReelsTouchAreaComponent
    {
        /// <summary>
        /// With AnimEngineIndex 3, the name is the icons holder name followed by "_3".
        /// </summary>
        protected override string CheatAreaPlaceholderTemplate => string.Concat(MachineEnvironment.SlotParams.ResourceConvention.IconsHolderName, '_', CheeseBurgerConstants.AnimEngineIndex);

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            var multiEnvironment = (MultiEngineMachineEnvironment)environment;
            environment.ReelConfig = multiEnvironment.MultiSlotParams.MultiReelConfigs[CheeseBurgerConstants.AnimEngineIndex];

            base.ProcessEnvironment(environment);
        }
    }
}
