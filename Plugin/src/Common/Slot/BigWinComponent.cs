/*
 * When big wins are enabled and the spin's winType is BIGWIN or FREE_XP_BIG_WIN, registers its
 * marker, announces a popup, sends a BigWin event carrying the awaiter, then awaits it.
 */
using ReelsEngine;
using Plugin.Common.Slot.Events;

namespace Plugin.Common.Slot
{
	internal class BigWinComponent : BaseExtraWinComponent
	{
		public const string Name = "BigWinComponent";

		public override async void Run(Awaiter<bool> awaiter)
		{
			if (_pluginFeatures.IsBigWinEnabled)
			{
				if (_responseWrapper.SpinGameResponse.winType == "BIGWIN" || _responseWrapper.SpinGameResponse.winType == "FREE_XP_BIG_WIN")
				{
					awaiter.AddRef();
					// The marker under Name lets five-of-a-kind components see that a big win
					// already fired this spin.
					CommunicationComponentsManager.SendMessage(Name, new BaseSlotComponentMessage());
					MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
					MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.BigWin(awaiter));
					await awaiter;
				}
			}
		}
	}
}
