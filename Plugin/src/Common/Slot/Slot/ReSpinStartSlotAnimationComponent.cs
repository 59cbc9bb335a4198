/*
 * Skips the start animation during a re-spin. When the last spin reports re-spins, resources are
 * released instead of running the base initialization. Nothing happens until Load has supplied a
 * context.
 */
namespace Plugin.Common.Slot.Slot
{
    internal class ReSpinStartSlotAnimationComponent : StartSlotAnimationComponent
    {
        public ReSpinStartSlotAnimationComponent(string animStateName = "anim", bool isPopup = true) : base(animStateName, isPopup)
        {
        }

        public override void Initialize()
        {
            if (_loadContext == null)
                return;
            if (_loadContext.ResponseWrapper.GameResponse.lastSpinResult.reSpinCount > 0)
            {
                FreeResources();
            }
            else
            {
                base.Initialize();
            }
        }
    }
}
