/*
 * Shows the win label and moves the DOS screen to its complete state. It then waits for Close or
 * Share, posts a result event, collects the winnings and switches to DosHideState(HideWin).
 */
using System.Threading.Tasks;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages.DOS.DosStates
{
	public class DosWinState: DosCollectableState
	{
		public override async Task Handle(IDosContext dosContext)
		{
			dosContext.DosScreen.ShowWinLabel();
			await dosContext.DosScreen.WaitWinLabel();
			await dosContext.DosScreen.ToCompleteState();
			await WaitPressed(dosContext);
			await Collect(dosContext);
			dosContext.DosState = new DosHideState(Enums.HideState.HideWin);
		}
		
		private async Task WaitPressed(IDosContext dosContext)
		{
			var buttonType = await await Task.WhenAny(
				dosContext.DosScreen.WaitClosePressed(),
				dosContext.DosScreen.WaitSharePressed());
			
			var userAction = Enums.UserAction.Close;
			// Any button other than Close, meaning Share, is reported as Collect.
			if (buttonType != Enums.ButtonType.CloseButton)
			{
				userAction = Enums.UserAction.Collect;
			}
			
			// Reports the current round one-based with that round's own win and a zero cost.
			EventStream.PostEvent(new DosUserBetActionResultEvent(
				dosContext.DosDataProvider.Token,
				(int)userAction,
				dosContext.DosDataProvider.CurrentRound + 1,
				4, 
				dosContext.DosDataProvider.RoundWinByIndex(dosContext.DosDataProvider.CurrentRound),
				0));
		}
	}
}
