/*
 * Async callbacks for a DOS purchase, covering page received or failed, buy started, success with
 * PaymentInfo, and error, failure, cancel, verification and timeout cases. OnErrorOccured returns
 * a bool, and currency info is read-write.
 */
using System.Threading.Tasks;

using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages
{
    public interface IDosPaymentCallBack
    {
        Task OnPaymentPageReceived(PaymentPage response);

        Task OnPaymentPageFailed();

        Task OnPurchaseSuccessful(PaymentInfo response);

        Task<bool> OnErrorOccured();

        Task OnTransactionFailed();

        Task OnUserCancelled();

        Task OnVerificationFailed();

        Task OnBuyStarted();

        Task OnTimeElapsed();

        DosCurrencyInfo CurrencyInfo { get; set; }

        bool PurchaseSuccessful { get; }
    }
}
