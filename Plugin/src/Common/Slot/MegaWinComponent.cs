/*
 * Only with the mega win feature on, and only for mega, big-win-and-dust or epic spin results, it
 * stores a message under its own name, announces an opened popup, then raises a mega win event
 * with the awaiter and waits on it.
 */
using System;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot
{
    class MegaWinComponent : BaseExtraWinComponent
    {
        public const string Name = "MegaWinComponent";

        public override async void Run(Awaiter<bool> awaiter)
        {
            if (_pluginFeatures.IsMegaWinEnabled)
            {
                if (_responseWrapper.SpinGameResponse.winType == "MEGA_WIN" ||
                _responseWrapper.SpinGameResponse.winType == "BIGWIN_AND_DUST" ||
                _responseWrapper.SpinGameResponse.winType == "EPIC_WIN")
                {
                    awaiter.AddRef();
                    // The stored message is what RateUsComponent looks up to learn that a mega win
                    // fired.
                    CommunicationComponentsManager.SendMessage(Name, new BaseSlotComponentMessage());
                    MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
                    MachineEnvironment.EventAggregator.SendMessage<ExtraWinEvents.MegaWin>(new ExtraWinEvents.MegaWin(awaiter));
                    await awaiter;
                }
            }
        }
    }
}
