/*
 * Raises a rate-us event and waits on the awaiter when an earlier extra-win component left a
 * message, the new rate-us triggers feature is on and the rate status is Potential.
 */
using System;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot
{
    class RateUsComponent : BaseExtraWinComponent
    {
        public override async void Run(Awaiter<bool> awaiter)
        {
            // Any one of the three stored messages suffices, and they must have been sent earlier
            // in the run.
            var test = CommunicationComponentsManager.GetMessage(MegaWinComponent.Name) ??
                (CommunicationComponentsManager.GetMessage("BigWinComponent") ??
                CommunicationComponentsManager.GetMessage("CustomExtraWinComponent"));

            if (test != null && _pluginFeatures.IsNewRateUsTriggersEnabled
                && _responseWrapper.SpinGameResponse.RateStatusEnum == RateStatus.Potential)
            {
                awaiter.AddRef();
                MachineEnvironment.EventAggregator.SendMessage<ExtraWinEvents.RateUs>(new ExtraWinEvents.RateUs(awaiter));
                await awaiter;
            }
        }
    }
}
