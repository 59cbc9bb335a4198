/*
 * Holds back the footer win message for spins where MagicShowUtils says cloning must run; every
 * other spin reports its win through the base footer sender.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.SlotEventSenders;

namespace Plugin.Common.Slot.Slot.Slot83
{

    internal class MagicShowFooterEventSenderComponent : FooterEventSenderComponent
    {
        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            if (!MagicShowUtils.IsNeedRunCloning(current))
            {
                base.SendWinMessage(current, previous);
            }
        }
    }
}
