/*
 * Gives screens one entry point for payments: fetching a payment page, checking and restoring
 * earlier purchases, buying, and listening for completed purchases. At construction it takes the
 * payment service and page provider from the factory once and initializes the service, and keeps
 * both for its lifetime. Each service-backed call checks IsInitialized and runs Initialize again
 * if needed, then forwards to the service. Client type and user id are filled in from the game
 * session where the caller does not pass them.
 */
using System;

namespace BrivaRix.Common.Payment
{
	using System.Collections.Generic;

	using BrivaRix.Common.Payment.PaymentPageProvider;
	using BrivaRix.Common.Screens;

	using Slots.Common;
    using Slots.Common.Lobby.Model.Payments;
    using System.Threading;

    using Slots.Common.Payments;
	using System.Threading.Tasks;

	public class PaymentFacade : IPaymentFacade
	{
		private readonly PaymentAbstractFactory _paymentAbstractFactory;
        private readonly GameSession _gameSession;

		private IPaymentService _paymentService;
		private IPaymentPageProvider _paymentPageService;

        public PaymentFacade(PaymentAbstractFactory paymentAbstractFactory, GameSession gameSession)
		{
			_paymentAbstractFactory = paymentAbstractFactory;
            _gameSession = gameSession;
			// Init must run here because every other member dereferences the two fields it sets.
			Init();
		}

		private void Init()
		{
			_paymentService = _paymentAbstractFactory.GetPaymentSystem();
			_paymentPageService = _paymentAbstractFactory.GetPaymentPageSystem();

			InitializePaymentService();
		}

        public async Task<PaymentPage> GetPaymentPage(PaymentType paymentType, IViewContext screen, CancellationToken cancellationToken, bool useSilentReconnect = true)
        {
            // Page requests go straight to the provider; the service's initialization state is not
            // checked on this path.
            return await _paymentPageService.GetPaymentPage(paymentType, screen, cancellationToken, useSilentReconnect);
        }

		public bool IsNeedRestore(long userDbId)
        {
			if (!_paymentService.IsInitialized())
		    {
			    InitializePaymentService();
		    }

		    return _paymentService.IsNeedRestore(userDbId);
        }

        public async Task<IEnumerable<PaymentInfo>> Restore(long userDbId)
        {
			if (!_paymentService.IsInitialized())
			{
				InitializePaymentService();
			}

			return await _paymentService.Restore(userDbId);
        }

        public async Task<PaymentInfo> Buy(ProductType productType, CurrencyInfoBase cost, TransactionSource transactionSource, PaymentType paymentType, ulong? tranFunnellId)
        {
			if (!_paymentService.IsInitialized())
			{
				InitializePaymentService();
			}

		    // The user id is read from the current session, so this overload needs SessionInfo to
		    // be set.
		    return await _paymentService.Buy(
                productType, 
                cost, 
                transactionSource, 
                paymentType,
                _gameSession.ClientType,
                _gameSession.SessionInfo.userDbId,
                tranFunnellId);
        }

		public async Task<PaymentInfo> Buy(ProductType productType, long transactionId, string productName, ulong? tranFunnellId)
		{
			if (!_paymentService.IsInitialized())
			{
				InitializePaymentService();
			}

			// Wraps the transaction id and product name in a PaymentInfo for the service's other
			// Buy overload; fields not set here keep their defaults.
			return await _paymentService.Buy(new PaymentInfo()
			    {
					ProductType = productType,
					TransactionId = transactionId,
					ProductName = productName,
                    UserDbId = _gameSession.SessionInfo.userDbId
			    }, tranFunnellId);
		}

        /// <summary>
        /// Handlers attach directly to the service taken in Init, so they stay bound to that
        /// instance.
        /// </summary>
        public event Action Purchased
        {
            add
            {
                _paymentService.Purchased += value;
            }
            remove
            {
                _paymentService.Purchased -= value;
            }
        }

		private void InitializePaymentService()
		{
			_paymentService.Initialize();
		}
	}
}
