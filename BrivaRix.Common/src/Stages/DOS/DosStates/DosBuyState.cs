/*
 * Runs the purchase step of the DOS state machine. Handle sets the next state to close, then calls
 * Buy up to the attempt limit and routes each payment result to the payment callback. Buy
 * subscribes OnPurchased to the facade's Purchased event while the facade call runs. OnPurchased
 * starts a 60-second confirmation wait, which Buy cancels once the payment result arrives. Buy
 * then waits for that wait's completion source, so the timer path has finished before Buy returns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Payments;
using BrivaRix.Common.Payment;
using Evtero;
using Slots.Common;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages.DOS.DosStates
{
	public class DosBuyState : DosCollectableState
	{
		private readonly IGameSession _gameSession;
		private CancellationTokenSource _cancelationTimer;
		private TaskCompletionSource<Unit> _callbackComplete;
		private IDosPaymentCallBack _callback;
		private TransactionSource _transactionSource;
		private DosPaymentType _paymentType;
		private IDosPaymentCallBack _paymentCallback;
		private IPaymentFacade _paymentFacade;
		private int _purchaseFailCounter;

		private readonly ulong? _tranFunnelId;

		private const int TIMES_TO_FAIL = 3;
		/// <summary>
		/// Milliseconds: OnPurchased waits 60 seconds before reporting elapsed time.
		/// </summary>
		private const int TIME_FOR_CONFIRMING = 60000;

		public DosBuyState(
			IPaymentFacade paymentFacade,
			IGameSession gameSession,
			DosPaymentType paymentType,
			IDosPaymentCallBack paymentCallback,
			ulong? tranFunnelId,
			TransactionSource trSource,
			int timesToFail = TIMES_TO_FAIL)
		{
			_paymentCallback = paymentCallback;
			_paymentType = paymentType;

			_gameSession = gameSession;
			// Maximum number of purchase attempts; it defaults to TIMES_TO_FAIL (3).
			_purchaseFailCounter = timesToFail;
			_transactionSource = trSource;
			_tranFunnelId = tranFunnelId;
			_paymentFacade = paymentFacade;
		}

		public override async Task Handle(IDosContext dosContext)
		{
			// Set first, so the context moves to DosCloseState after this step unless a successful
			// Dos purchase replaces it with DOSExitState.
			dosContext.DosState = new DosCloseState();

			await _paymentCallback.OnBuyStarted();

			var error = false;
			var counter = 0;

			// Trace with the default limit of 3, where every Buy fails and the user always picks
			// retry: counter goes 0, 1, 2, 3. The user is asked again after the third failure, the
			// loop then ends with error true, and OnTransactionFailed fires.
			while (counter < _purchaseFailCounter)
			{
				error = false;
				var paymentInfo = await Buy(_paymentCallback);

				if (paymentInfo != null)
				{
					if (paymentInfo.Status == PaymentStatusV2.ConfirmedByServer || paymentInfo.Status == PaymentStatusV2.ConfirmedByUser)
					{
						await _paymentCallback.OnPurchaseSuccessful(paymentInfo);
						if (paymentInfo.ProductType == ProductType.Dos)
						{
							// Dos purchase completed - exiting dos
							dosContext.DosState = new DOSExitState();
						}
					}
					else if (paymentInfo.Status == PaymentStatusV2.DeferredByUser)
					{
						await _paymentCallback.OnUserCancelled();
					}
					else if (paymentInfo.Error == PaymentError.SessionVerificationFailed || paymentInfo.Error == PaymentError.TokenVerificationFailed)
					{
						await _paymentCallback.OnVerificationFailed();
					}
					else
					{
						error = true;
					}
				}
				else
				{
					error = true;
				}

				// Success, user deferral and verification failures leave error false and stop at
				// once; only a null result or an unmatched status reaches the retry prompt.
				if(!error || counter >= _purchaseFailCounter)
				    break;
				
				var needTryAgain = await _paymentCallback.OnErrorOccured();
				// Declining the retry clears error, so OnTransactionFailed is not raised when the
				// user chooses to stop.
				if (!needTryAgain) {
					error = false;
					break;	
				}

				counter++;
			}

			if (error)
			    await _paymentCallback.OnTransactionFailed();
		}

		private async void OnPurchased()
		{
			// Removed right away, so one Purchased event starts a single timer for the current Buy
			// call.
			_paymentFacade.Purchased -= OnPurchased;

			_callbackComplete = new TaskCompletionSource<Unit>();
			_cancelationTimer = new CancellationTokenSource();

			try
			{
				// When Buy cancels this token, the wait ends early and the source completes
				// without OnTimeElapsed being called.
				await Task.Delay(TIME_FOR_CONFIRMING, _cancelationTimer.Token);
			}
			catch (OperationCanceledException)
			{
				_callbackComplete.SetResult(new Unit());
				return;
			}

			// Runs only if the full 60 s passed.
			if (_cancelationTimer.IsCancellationRequested == false)
			    await _paymentCallback.OnTimeElapsed();

			_callbackComplete.SetResult(new Unit());
		}

		protected async Task<PaymentInfo> Buy(IDosPaymentCallBack paymentCallback)
		{
			_paymentFacade.Purchased += OnPurchased;

			var productType = ProductType.Dos;
			var paymentType = PaymentType.Dos;

			// Buy-back purchases extra rounds; any other payment type buys the Dos product.
			if (_paymentType == DosPaymentType.DosBuyBack)
			{
				productType = ProductType.ExtraRounds;
				paymentType = PaymentType.ExtraRounds;
			}

			var buyTask = _paymentFacade.Buy(productType, paymentCallback.CurrencyInfo, _transactionSource, paymentType, _tranFunnelId);
			PaymentInfo paymentInfo;
			// The global overlay is shown only while the facade's purchase result is awaited.
			using (Static.OverlayManager.ShowGlobalOverlay())
			{
				paymentInfo = await buyTask;
			}

			// Stops a pending confirmation wait; the field stays null until Purchased has fired at
			// least once for this state.
			if (_cancelationTimer != null)
			    _cancelationTimer.Cancel();
			_paymentFacade.Purchased -= OnPurchased;

			// Waits for OnPurchased to finish, including any OnTimeElapsed call, before the result
			// is handed back.
			if (_callbackComplete != null && !_callbackComplete.Task.IsCompleted)
			    await _callbackComplete.Task;

			return paymentInfo;
		}
	}
}
