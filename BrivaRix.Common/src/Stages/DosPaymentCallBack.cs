/*
 * Implements the DOS payment callbacks. It keeps the currency info taken from the payment page,
 * shows the success, try-again and transaction popups on the DOS screen, and records a successful
 * purchase. Several callbacks have empty bodies and complete immediately.
 */
using System.Linq;
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Payments;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.SuperBonus;
using Evtero;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages
{
	public class DosPaymentCallBack : IDosPaymentCallBack
	{
		private readonly IDosContext _dosContext;
		private DosPaymentType _paymentType;
		public DosCurrencyInfo CurrencyInfo { get; set; }
		public bool PurchaseSuccessful { get; private set; }

		public DosPaymentCallBack(IDosContext dosContext, DosPaymentType paymentType)
		{
			_dosContext = dosContext;
			_paymentType = paymentType;
		}

		public async Task OnPaymentPageReceived(PaymentPage response)
		{
			var dosCurrencyInfo = response.GetCurrencyInfos<DosCurrencyInfo>();

			// A missing or empty list, or a null first entry, leaves the previous CurrencyInfo
			// unchanged; only the first entry is used.
			if (dosCurrencyInfo == null || !dosCurrencyInfo.Any())
			    return;

			var info = dosCurrencyInfo[0];
			if (info == null)
			    return;

			CurrencyInfo = info;
		}

		public async Task OnPaymentPageFailed()
		{
			CurrencyInfo = null;
		}

		public async Task OnPurchaseSuccessful(PaymentInfo response)
		{
			// For buy-back, the coin count comes from CurrencyInfo read as CoinsCurrencyInfo;
			// other payment types show 0 coins.
			var coins = _paymentType == DosPaymentType.DosBuyBack ? ((CoinsCurrencyInfo)CurrencyInfo).quantity : 0;
			// Status points are 0 when the TRS controller is disabled.
			var statusPoints = _dosContext.TrsController.IsEnabled ? _dosContext.TrsController.GetStatusPointsAmountForPurchase(CurrencyInfo.cost) : 0;

			var purchaseSuccessfullPopup = await _dosContext.ScreenFactory.PurchaseSuccessfullPopup();
			purchaseSuccessfullPopup.Init(coins, statusPoints, (PurchasePopupType)_paymentType);

			await _dosContext.DosScreen.ShowModal<Unit>(purchaseSuccessfullPopup);
			// Set only after the success popup has been dismissed.
			PurchaseSuccessful = true;
		}

		public async Task<bool> OnErrorOccured()
		{
			var tryAgainPopup = await _dosContext.ScreenFactory.DosTryAgainPopup();
			// DosBuyState uses the popup's bool answer to decide whether to retry the purchase.
			return await _dosContext.DosScreen.ShowModal<bool>(tryAgainPopup);
		}

		public async Task OnTransactionFailed()
		{
		}

		public async Task OnVerificationFailed()
		{
			var transactionPopup = await _dosContext.ScreenFactory.DosTransactionPopup();
			await _dosContext.DosScreen.ShowModal<bool>(transactionPopup);
		}

		public async Task OnUserCancelled()
		{
		}

		public Task OnBuyStarted()
		{
			// Completes after an empty action has run on the thread pool.
			return Task.Run(() => { });
		}

		public async Task OnTimeElapsed()
		{
		}
	}
}
