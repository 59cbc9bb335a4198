/*
 * Fetches the payment page for the SbrAdditionRespin payment type and hands it to the callback, or
 * reports failure when the facade returns null; either way, the flow then moves to ExitState.
 */
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Payment;
using Slots.Common.Lobby.Model.Payments;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
	public class CurrencyCostsState : ISbrPaymentFlowState
	{
		private IPaymentFacade _paymentFacade;

		public CurrencyCostsState(IPaymentFacade paymentFacade)
		{
			_paymentFacade = paymentFacade;
		}

		public async Task Handle(IStateContext paymentFlow, CancellationToken token)
		{
			var paymentPage = await _paymentFacade.GetPaymentPage(
				PaymentType.SbrAdditionRespin,
				null,
				token,
				true);
			
			// A null page is the only failure signal checked here.
			if (paymentPage != null)
			{
				await paymentFlow.CallBack.OnPaymentPageReceived(paymentPage);
			}
			else
			{
				await paymentFlow.CallBack.OnPaymentPageFailed();
			}

			paymentFlow.RespinFlowState = new ExitState();
		}
	}
}
