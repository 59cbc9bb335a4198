/*
 * Base for buy stages that go through a payment page, wrapping the derived class's payment-service
 * setup with error handling. InitializePaymentServiceBase calls InitializePaymentServiceAbstract;
 * an AppException is reported to analytics and rethrown. A missing payment page or a failed API
 * request is then logged and turned into a result of true instead of an exception, while any other
 * exception reaches the caller.
 */
using System;
using System.Threading.Tasks;

using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Exceptions;

using XLog;

namespace BrivaRix.Common.Stages
{
    public abstract class BuyThroughPaymentPageSubStage<TParams, TResult> : BuyProductSubStageBase<TParams, TResult>
        where TParams : StageParamsBase
        where TResult : BuyProductStageResultBase
    {
        static readonly Logger Log = LogManager.Default.GetLogger(typeof(BuyThroughPaymentPageSubStage<TParams, TResult>).Name);

        protected BuyThroughPaymentPageSubStage(IScreenFactory screenFactory, 
            IGameSession gameSession, 
            ApplicationEventsAggregator applicationEventsAggregator, 
            ISocialService socialService,
            IEventStreamWritersFactory esWritersFactory) : base(screenFactory, gameSession, applicationEventsAggregator, socialService, esWritersFactory)
        {
        }
        
        protected async Task<Boolean> InitializePaymentServiceBase()
        {
            try
            {
                try
                {
                    return await this.InitializePaymentServiceAbstract();
                }
                catch (Core.AppException ex)
                {
                    Analytics.Instance.PaymentPageFailed(ex);
                    throw;
                }
            }
            catch (PaymentPageMissingException ex)
            {
                // If this exception is also an AppException it has already been reported to
                // analytics by the inner catch; either way the caller receives true, the same
                // value a successful setup may return.
                Log.Error("Caught PaymentPageMissingException", ex);
                return true;
            }
            catch (ApiRequestException ex)
            {
                Log.Error("Caught ApiRequestException", ex);
                return true;
            }
        }

        protected abstract Task<Boolean> InitializePaymentServiceAbstract();
    }
}
