/*
 * Runs the respin purchase step of a state-driven payment flow. Handle announces the start, tries
 * to buy up to the configured number of times, reports each outcome through the context's
 * callback, and finally sets the flow to ExitState. Each attempt subscribes to the facade's
 * Purchased event. When it fires, a 60-second timer starts that reports OnTimeElapsed unless Buy
 * returns first and cancels it. BuyRespin waits for that handler to finish before returning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Payment;
using Evtero;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
	public class BuyRespinState : ISbrPaymentFlowState
	{
		/// <summary>
		/// Default number of attempts, which the constructor's timesToFail argument can replace.
		/// </summary>
		private const int TIMES_TO_FAIL = 3;
		/// <summary>
		/// Delay in milliseconds (60 seconds) after Purchased fires before OnTimeElapsed is
		/// reported.
		/// </summary>
		private const int TIME_FOR_CONFIRMING = 60000;
		
		private readonly IPaymentFacade _paymentFacade;
		private readonly ulong? _tranFunnelId;
		
		private CurrencyInfoBase _currencyInfo;
		private CancellationTokenSource _cancelationTimer;
		private TaskCompletionSource<Unit> _callbackComplete;
		private ISbrCallBack _callback;
		private TransactionSource _transactionSource;

		private int _purchaseFailCounter;

		public BuyRespinState(
			IPaymentFacade paymentFacade,
			CurrencyInfoBase curInfo,
			ulong? tranFunnelId,
			TransactionSource trSource = TransactionSource.BrivaRix,
			int timesToFail = TIMES_TO_FAIL)
		{
			_paymentFacade = paymentFacade;
			_purchaseFailCounter = timesToFail;
			_currencyInfo = curInfo;
			_transactionSource = trSource;
			_tranFunnelId = tranFunnelId;
		}

		public async Task Handle(IStateContext paymentFlow, CancellationToken token)
		{
			_callback = paymentFlow.CallBack;
			await paymentFlow.CallBack.OnBuyRespinStarted();
			var error = false;
			// Success, pending, user cancel and verification failure each end the loop after one
			// attempt. Only a null result or another failure retries. For example, with 3
			// attempts, three failures give three OnErrorOccured calls and then
			// OnTransactionFailed.
			for(var pc = 0; pc < _purchaseFailCounter; pc++)
			{
				error = false;
				var paymentInfo = await BuyRespin(paymentFlow.CallBack).WithCancellation(token);
				// Error was reset to false above, so breaking here skips OnTransactionFailed.
				if (token.IsCancellationRequested) break;
				
				if (paymentInfo != null)
				{
					if (paymentInfo.Status == PaymentStatusV2.Complete ||
					    paymentInfo.Status == PaymentStatusV2.Pending)
						await paymentFlow.CallBack.OnPurchaseSuccessful(paymentInfo);
					else if (paymentInfo.Status == PaymentStatusV2.Cancelled)
						await paymentFlow.CallBack.OnUserCancelled();
					else if (paymentInfo.Error == PaymentError.VerificationFailed ||
					         paymentInfo.Error == PaymentError.VerificationFailedWithNoInfo)
						await paymentFlow.CallBack.OnVerificationFailed();
					else
						error = true;
				}
				else
					error = true;

				if (!error) break;

				await paymentFlow.CallBack.OnErrorOccured();
				if (token.IsCancellationRequested) break;
			}

			if (error)
				await paymentFlow.CallBack.OnTransactionFailed();

			paymentFlow.RespinFlowState = new ExitState();
		}

		private async void OnPurchased()
		{
			// Unsubscribing at once keeps a repeated Purchased event from starting a second timer
			// in the same attempt.
			_paymentFacade.Purchased -= OnPurchased;
			
			_callbackComplete = new TaskCompletionSource<Unit>();
			_cancelationTimer = new CancellationTokenSource();
			
			try
			{
				await Task.Delay(TIME_FOR_CONFIRMING, _cancelationTimer.Token);
			}
			catch (OperationCanceledException)
			{
				// Completing the task here still releases BuyRespin's await after it cancels the
				// timer.
				_callbackComplete.SetResult(new Unit());
				return;
			}
			
			if (!_cancelationTimer.IsCancellationRequested)
				await _callback.OnTimeElapsed();
			_callbackComplete.SetResult(new Unit());
		}

		protected async Task<PaymentInfo> BuyRespin(ISbrCallBack callBacks)
		{
			// Subscribing before Buy lets a Purchased event raised during the purchase reach
			// OnPurchased.
			_paymentFacade.Purchased += OnPurchased;
			
			var paymentInfo = await _paymentFacade.Buy(
				ProductType.SuperBonusRespin,
				_currencyInfo,
				_transactionSource,
				PaymentType.SbrAdditionRespin,
				_tranFunnelId);

			// Stops a running timer so OnTimeElapsed is not reported after Buy has returned; the
			// field stays null if Purchased never fired.
			_cancelationTimer?.Cancel();
			_paymentFacade.Purchased -= OnPurchased;
			
			// Waiting here keeps OnPurchased's callback from overlapping the outcome reports that
			// Handle makes next.
			if (_callbackComplete != null && !_callbackComplete.Task.IsCompleted)
				await _callbackComplete.Task;
						
			return paymentInfo;
		}
	}
}
