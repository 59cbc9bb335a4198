/*
 * Skips the Win message when KingOfGrillUtils.IsGrillMasterRun reports the current spin. Any other
 * spin sends its win amount and free-spin count asynchronously.
 */
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot85
{
    class KingOfGrillFooterEventSenderComponent : FooterEventSenderComponent
    {
        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            if (!KingOfGrillUtils.IsGrillMasterRun(current))
                MachineEnvironment.EventAggregator.SendMessageAsync(new Win(current.WinAmount, current.FreeSpinsAmount), null);
        }
    }
}
