/*
 * Fetches the payment page for the DOS payment type and passes it, or the failure, to the payment
 * callback. It then copies the callback's currency info into the context and moves the context to
 * DOSExitState.
 */
using System;
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Payments;

namespace BrivaRix.Common.Stages.DOS.DosStates
{
	public class DosCurrencyCostsState : IDosState
	{
		private DosPaymentType _paymentType;
		private IDosPaymentCallBack _paymentCallBack;
		private IDosContext _dosContext;

		public DosCurrencyCostsState(DosPaymentType paymentType, IDosPaymentCallBack paymentCallBack, IDosContext dosContext)
		{
			_paymentCallBack = paymentCallBack;
			_paymentType = paymentType;
			_dosContext = dosContext;
		}

		public async Task Handle(IDosContext dosContext)
		{
			var response = await GetCurrencyCosts();

			if (response != null)
			    await _paymentCallBack.OnPaymentPageReceived(response);
			else
			    await _paymentCallBack.OnPaymentPageFailed();

			// After OnPaymentPageFailed the callback's CurrencyInfo is null, so the data provider
			// receives null.
			dosContext.UpdateCurrencyInfo(_paymentCallBack.CurrencyInfo);
			dosContext.DosState = new DOSExitState();
		}

		protected async Task<PaymentPage> GetCurrencyCosts()
		{
			var paymentType = PaymentType.Dos;
			
			// Buy-back prices extra rounds; other types use the Dos payment page.
			if (_paymentType == DosPaymentType.DosBuyBack)
			    paymentType = PaymentType.ExtraRounds;
			
			try 
			{
				var response = await _dosContext.PaymentFacade.GetPaymentPage(paymentType, _dosContext.DosScreen, _dosContext.DosToken);

				return response;
			}
			catch (OperationCanceledException)
			{
				// A request cancelled through the DOS token returns null, which Handle reports
				// through OnPaymentPageFailed.
				_dosContext.DosState = new DosCompleteState();
				return null;
			}
		}
	}
}
