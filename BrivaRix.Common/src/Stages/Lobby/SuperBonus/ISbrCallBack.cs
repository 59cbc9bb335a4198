/*
 * Asynchronous callbacks for each Sbr payment flow outcome: the payment page received or failed, a
 * successful purchase, errors, transaction or verification failure, user cancellation, respin
 * start and elapsed time. Each returns a Task so the flow can await it.
 */
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
    public interface ISbrCallBack
    {
        Task OnPaymentPageReceived(PaymentPage response);
        Task OnPaymentPageFailed();
        Task OnPurchaseSuccessful(PaymentInfo response);
        Task OnErrorOccured();
        Task OnTransactionFailed();
        Task OnUserCancelled();
        Task OnVerificationFailed();
        Task OnBuyRespinStarted();
        Task OnTimeElapsed();
    }
}
