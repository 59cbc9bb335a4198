using System.Threading.Tasks;
using Slots.Android.Payments;
using Slots.Common.Payments;
using Xunit;

namespace AndroidTests
{
    public class PurchaseTests
    {
        [Fact]
        public async Task PurchaseIsAnsweredUnpaid()
        {
            using (var rig = new AndroidRig())
            {
                // Initialize comes before the purchase here; the second test shows what a purchase
                // does without it.
                var service = new GooglePurchaseService(new PlayBillingService(rig.Activity, string.Empty));
                Assert.True(service.Initialize());
                var payment = new PaymentInfo { ProductName = "coins_100", TransactionId = 7 };

                await service.Purchase(payment);

                Assert.Equal(PaymentStatusV2.Cancelled, payment.Status);
                Assert.Null(payment.PurchaseData);
                Assert.Null(payment.PurchaseSignature);
                // With no purchase data, the payment counts neither as purchased nor as
                // consumable.
                Assert.False(await service.IsPurchased(payment));
                Assert.False(await service.Consume(payment));
            }
        }

        [Fact]
        public async Task PurchaseBeforeBillingIsInitializedFailsAsUnavailable()
        {
            using (var rig = new AndroidRig())
            {
                var service = new GooglePurchaseService(new PlayBillingService(rig.Activity, string.Empty));
                var payment = new PaymentInfo { ProductName = "coins_100", TransactionId = 8 };

                await service.Purchase(payment);

                Assert.Equal(PaymentError.ServiceUnavailable, payment.Error);
                Assert.NotEqual(PaymentStatusV2.Purchased, payment.Status);
            }
        }
    }
}
