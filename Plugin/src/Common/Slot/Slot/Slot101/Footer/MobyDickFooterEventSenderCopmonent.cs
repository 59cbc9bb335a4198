/*
 * Footer event sender that holds back some messages. The decelerate message is skipped when any
 * view reel contains 14 or 15. The win message is skipped when any progressive state has
 * checkpoints; otherwise a Win with the win amount and free-spins amount is sent directly. Load
 * must run before either send, because it stores the response wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.SlotEventSenders;

namespace Plugin.Common.Slot.Slot.Slot101.Footer
{
    internal class MobyDickFooterEventSenderCopmonent : FooterEventSenderComponent
    {
        private ResponseWrapper _responseWrapper;


        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        protected override void SendDeceletateMessage()
        {
            // A missing spin result does not block the message.
            if (_responseWrapper.SpinResult!=null && _responseWrapper.SpinResult.viewReels.Any(reel => reel.Contains(14) || reel.Contains(15)))
                return;
            base.SendDeceletateMessage();
        }

        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            var states = current.ProgressiveStates;
            if (states != null &&
                states.Any(t => t.checkpoints != null))
                return;
            MachineEnvironment.EventAggregator.SendMessageAsync(new Win(current.WinAmount, current.FreeSpinsAmount));
        }
    }
}
