/*
 * For winType FREE_XP_BIG_WIN, adds a reference to the awaiter and sends a FreeDoubleXP event
 * carrying it, without checking features.
 */
using ReelsEngine;
using Plugin.Common.Slot.Events;

namespace Plugin.Common.Slot
{
	internal class FreeDoubleXpComponent : BaseExtraWinComponent
	{
		public override void Run(Awaiter<bool> awaiter)
		{
			if (_responseWrapper.SpinGameResponse.winType == "FREE_XP_BIG_WIN")
			{
				awaiter.AddRef();
				MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.FreeDoubleXP(awaiter));
			}
		}
	}
}
