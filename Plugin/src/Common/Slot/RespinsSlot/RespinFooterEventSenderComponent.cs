/*
 * Adds respin messages to the footer event sender by hooking states and transitions of the respins
 * state machine. A stop message is sent when Respins is entering and when EndRespinsToIdle fires.
 * Each respin request sends the accelerate message, plus a win message while respins remain. Load
 * must run before Subscribe, because Subscribe uses the state machine that Load looks up.
 * Unsubscribe checks for null, so it also works if Load never ran.
 */
namespace Plugin.Common.Slot.RespinsSlot
{
	using System;
	using Evtero.Events;
	using ReelsEngine.BaseGame.GameStateMachine.States;
	using ReelsEngine.BaseGame.ReelNetAPI;
	using Plugin.Common.Slot.Events;
	using Plugin.Common.Slot.Slot;
	using Slots.Common;
	using Plugin.Common.Slot.SlotEventSenders;

	internal class RespinFooterEventSenderComponent : FooterEventSenderComponent
	{
		protected RespinsStateMachine<SpinResponse> RespinsStateMachine;

		public override void Load(LoadContext context)
		{
			base.Load(context);
			RespinsStateMachine = context.GameEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
		}

		public override void Subscribe()
		{
			base.Subscribe();
			RespinsStateMachine.Respins.Entering += SendStopMessage;
			RespinsStateMachine.RespinsToMakeRequest.Triggered += SendAccelerateMessage;
			RespinsStateMachine.EndRespinsToIdle.Triggered += EndRespinsToIdleOnTriggered;
			RespinsStateMachine.Respins.ParamedExited += SendWinMessage;
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();
			if (RespinsStateMachine != null)
			{
				RespinsStateMachine.Respins.Entering -= SendStopMessage;
				RespinsStateMachine.RespinsToMakeRequest.Triggered -= SendAccelerateMessage;
				RespinsStateMachine.EndRespinsToIdle.Triggered -= EndRespinsToIdleOnTriggered;
				RespinsStateMachine.Respins.ParamedExited -= SendWinMessage;
			}
		}

		/// <summary>
		/// When the previous response still had respins, the win reported is the current collapsing
		/// win amount rather than the base calculation.
		/// </summary>
		protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
		{
			if (previous != null && previous.ReSpinCount > 0)
			{
				MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(current.CollapsingWinAmount, current.FreeSpinsAmount));
			}
			else
			{
				base.SendWinMessage(current, previous);
			}
		}

		protected override void SendAccelerateMessage(Event e)
		{
			base.SendAccelerateMessage(e);
			SpinResponse spinResponse = RespinsStateMachine.Respins.CurrentResponse;
			// Sends the running collapsing win only while respins remain, for example a
			// ReSpinCount of 2.
			if (spinResponse.ReSpinCount > 0)
				MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(spinResponse.CollapsingWinAmount, spinResponse.FreeSpinsAmount));
		}

		private void EndRespinsToIdleOnTriggered(Event e)
		{
			SendStopMessage();
		}
	}
}
