/*
 * Handles a finished scatter bonus by starting free spins or handing over to a minigame. A
 * positive free spin count marks the response as beginning free spins, with gift free spins added
 * to the count. It then shows the start popup and resumes the state machine once the popup
 * releases its awaiter. Otherwise the response is flagged as a bonus instead of a scatter and the
 * machine resumes at once.
 */
namespace Plugin.Common.Slot.Scatter
{
	using System;
	using ReelsEngine;
	using ReelsEngine.EventArgs;
	using ReelsEngine.BaseGame.ReelNetAPI;
	using Plugin.Common.Slot.Components.ProgressPanel;
	using Plugin.Common.Slot.Events;
	using Slots.Common;
	using FreeSpins = ReelsEngine.EventArgs.FreeSpins;

	internal class FreeSpinsOrMinigameScatterComponent : ScatterBonusComponent
	{
		public FreeSpinsOrMinigameScatterComponent(SlotBonus scatterBonus)
			: base(scatterBonus)
		{
		}

		protected override void ProcessResult(SlotBonusResult result)
		{
			var response = GameStateMachine.Scatter.CurrentResponse;
			if (result.ScatterInfo.FreeSpinCount > 0)
			{
				response.FreeSpins.IsBegin = true;
				response.IsNextSpinWillBeGift = false;
				// For example, a scatter count of 10 with 2 gift spins gives Count 12 and
				// CurrentFreeSpins 12, and adds 10 to TotalFreeSpins.
				response.FreeSpins.Count = result.ScatterInfo.FreeSpinCount + response.giftFreeSpins;

				response.freeSpinModeId = result.ScatterInfo.Id;

				response.CurrentFreeSpins = response.FreeSpins.Count;
				response.TotalFreeSpins += result.ScatterInfo.FreeSpinCount;

				StartFreeSpinPopup(response);
				MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
			}
			else
			{
				response.IsBonus = true;
				response.IsScatter = false;
				GameStateMachine.Resume();
			}
		}

		protected async void StartFreeSpinPopup(SpinResponse response)
		{
			var awaiter = new Awaiter();
			awaiter.AddRef();

			// The popup is shown spins without gifts, so 12 minus 2 gives 10 in the example above.
			MachineEnvironment.EventAggregator.SendMessage(new FreeSpins.Start(awaiter, 0, response.TotalFreeSpins, response.CurrentFreeSpins - response.giftFreeSpins, response.freeSpinModeId));

			await awaiter;
			GameStateMachine.Resume();
		}
	}
}
