/*
 * Free-spins count for the popup, less one when the previous spin had respins left and marked the
 * next spin as a gift; for example, 5 becomes 4.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot94
{
    class CabaretRougePopupEventSenderComponent : Plugin.Common.Slot.SlotEventSenders.PopupEventSenderComponent
    {
        protected override int CalculateFreeSpinsQuantity(SpinResponse current, SpinResponse previous)
        {
            var quantity = base.CalculateFreeSpinsQuantity(current, previous);
            if (previous != null && previous.ReSpinCount > 0 && previous.IsNextSpinWillBeGift)
            {
                quantity--;
            }
            return quantity;
        }
    }
}
