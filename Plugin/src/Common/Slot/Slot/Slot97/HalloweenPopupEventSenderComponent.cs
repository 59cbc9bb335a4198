/*
 * Before the base end-of-free-spin popup runs, any mode id other than MagicOrb is rewritten to
 * RegularFS on the response itself, so the base sees only those two modes.
 */
using Plugin.Common.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenPopupEventSenderComponent : PopupEventSenderComponent
    {
        protected override void OnEndFreeSpinPopup(SpinResponse current, SpinResponse previous)
        {
            if(current.freeSpinModeId != (int)HalloweenFreeSpinModes.MagicOrb)
            {
                current.freeSpinModeId = (int)HalloweenFreeSpinModes.RegularFS;
            }

            base.OnEndFreeSpinPopup(current, previous);
        }
    }
}
