/*
 * Sends the Decelerate message only when the stored spin result has no dragon free-spins mode and
 * does not start free dragons, as judged by DragonChaseUtils after CheckForWilds. Load must run
 * first so the response wrapper is held.
 */
using static Plugin.Common.Slot.Events.ReelsEvents;
using Plugin.Common.Slot.SlotEventSenders;

namespace Plugin.Common.Slot.Slot.Slot81
{
	internal class DragonChaseFooterEventSenderCopmonent : FooterEventSenderComponent
	{
		private ResponseWrapper _responseWrapper;

		public override void Load(LoadContext context)
		{
			base.Load(context);
			_responseWrapper = context.ResponseWrapper;
		}

		protected override void SendDeceletateMessage()
		{
			var dragonUtils = DragonChaseUtils.Create();
			dragonUtils.CheckForWilds(_responseWrapper.SpinResult);
			if (dragonUtils.DragonMode == DragonsFreeSpinsMode.None && !dragonUtils.IsStartFreeDragon)
			{
				MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>();
			}
		}
	}
}
