/*
 * Runs the paid undo offer in the DOS flow. It opens a payments writer with a new transaction
 * funnel id, then runs DosCurrencyCostsState, which fills the shared DosPaymentCallBack with the
 * undo price. After the lose animations and the undo screen, it waits for Close or Undo. Close
 * runs Close and sets DOSExitState. Undo runs DosBuyState with the same callback and funnel id,
 * and a successful purchase sets UndoLastRound. The callback links the cost lookup, the purchase
 * and the final success check.
 */
using System.Threading.Tasks;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.DOS.Enums;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Analytics.EventStreaming.Payments;
using UserAction = BrivaRix.Common.Stages.DOS.Enums.UserAction;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages.DOS.DosStates
{
	public class DosUndoState : DosCollectableState
	{
		/// <summary>
		/// May be null. In that case no undo price text is set and no purchase is run.
		/// </summary>
		private CurrencyInfoBase _currencyInfo;
		
		public override async Task Handle(IDosContext dosContext)
		{
			var esPaymentsWriter = dosContext.EventStreamWritersFactory.CreatePaymentsWriterWithNewTranFunnelId();
			esPaymentsWriter.PostUserBuyActionEvent(BuyActionSource.DosUndo, dosContext.DeviceInfo, ApplicationState.Active);

			var paymentCallback = new DosPaymentCallBack(dosContext, DosPaymentType.DosUndo);
			try
			{
				await dosContext.ProcessState(new DosCurrencyCostsState(DosPaymentType.DosUndo, paymentCallback, dosContext));
				_currencyInfo = paymentCallback.CurrencyInfo;
			}
			catch
			{
				// If the cost lookup throws, the impression is still posted as failed with
				// whatever cost the callback holds, and then the exception is rethrown.
				_currencyInfo = paymentCallback.CurrencyInfo;
				esPaymentsWriter.PostMonetizationDialogImpressionEvent(_currencyInfo, false);
				throw;
			}

			esPaymentsWriter.PostMonetizationDialogImpressionEvent(_currencyInfo, true);
			if (_currencyInfo != null)
			{
				dosContext.DosScreen.UpdateUndoText(_currencyInfo.cost);
			}
			await dosContext.DosScreen.ShowLoseAnimations();
			// The undo screen is told whether the player has any TRS points.
			await dosContext.DosScreen.ToUndoState(dosContext.DosDataProvider.TrsPoints > 0);
			var buttonType = await WaitPressed(dosContext);
			await ProcessResult(buttonType, dosContext, paymentCallback, esPaymentsWriter);
			dosContext.DosState = new DosHideState(HideState.HideUndo);
		}
		
		private async Task<ButtonType> WaitPressed(IDosContext dosContext)
		{
			// WhenAny completes with the first finished wait, and the second await unwraps its
			// ButtonType. The other wait is not cancelled.
			var buttonType = await await Task.WhenAny(
				dosContext.DosScreen.WaitClosePressed(),
				dosContext.DosScreen.WaitUndoPressed());
			
			var userAction = UserAction.Close;
			if (buttonType != ButtonType.CloseButton)
			{
				userAction = UserAction.GetLoosingReward;
			}
			
			// The round is reported one-based with the previous round's win, or with the original
			// win in round zero. For example, CurrentRound 2 reports round 3 with
			// RoundWinByIndex(1). The cost is the default value when no cost info exists.
			EventStream.PostEvent(new DosUserBetActionResultEvent(
				dosContext.DosDataProvider.Token,
				(int) userAction,
				dosContext.DosDataProvider.CurrentRound + 1,
				2, 
				dosContext.DosDataProvider.CurrentRound > 0
					? dosContext.DosDataProvider.RoundWinByIndex(dosContext.DosDataProvider.CurrentRound - 1)
					: dosContext.DosDataProvider.OriginalWinAmount,
				_currencyInfo != null ? _currencyInfo.cost : default));

			return buttonType;
		}
		
		private async Task ProcessResult(ButtonType buttonType, IDosContext dosContext, IDosPaymentCallBack paymentCallback,
			IEventStreamPaymentsWriter esPaymentsWriter)
		{
			esPaymentsWriter.PostMonetizationDialogUserActionEvent(_currencyInfo, buttonType != ButtonType.CloseButton);

			if (buttonType == ButtonType.CloseButton)
			{
				await Close(dosContext);
				dosContext.DosState = new DOSExitState();
				return;
			}

			// With no cost info the purchase is skipped, and UndoLastRound then depends only on
			// what the callback already reports.
			if (paymentCallback.CurrencyInfo != null)
			{
				await dosContext.ProcessState(new DosBuyState(
					dosContext.PaymentFacade, 
					dosContext.GameSession, 
					DosPaymentType.DosUndo, 
					paymentCallback, 
					esPaymentsWriter.TranFunnelId, 
					TransactionSource.DosUndo));
			}
			if (paymentCallback.PurchaseSuccessful)
			{
				dosContext.UndoLastRound = true;
			}
		}
	}
} 
