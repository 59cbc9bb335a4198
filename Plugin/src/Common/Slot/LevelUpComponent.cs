/*
 * Raises a level reward event carrying the awaiter, the spin rewards and the rate status when
 * rewards exist, waits for it, and disables the remaining run components when the awaiter result
 * is true.
 */
using System;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using Slots.Common;


namespace Plugin.Common.Slot
{
    class LevelUpComponent : BaseExtraWinComponent
    {
        public override async void Run(Awaiter<bool> awaiter)
        {
            // Null rewards skip the event and leave the awaiter untouched.
            if (_responseWrapper.SpinGameResponse.rewards != null)
            {
                awaiter.AddRef();
                MachineEnvironment.EventAggregator.SendMessage<ExtraWinEvents.LevelReward>(new ExtraWinEvents.LevelReward(awaiter, _responseWrapper.SpinGameResponse.rewards, _responseWrapper.SpinGameResponse.RateStatusEnum));
                await awaiter;
                if (awaiter.Result)
                {
                    CommunicationComponentsManager.DisableRunComponents();
                }
            }
        }
    }
}
