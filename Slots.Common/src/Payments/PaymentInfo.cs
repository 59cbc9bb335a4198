/*
 * Carries one purchase through buying, validation and restore. It holds the product, the user, and
 * the transaction id that PaymentStorage matches on. It also holds the status and error the flow
 * sets, the store's purchase data and signature, and the cost. ToString gives a one-line summary
 * for logs.
 */
using Slots.Common.Lobby.Model.Bonus.MGAP;

namespace Slots.Common.Payments
{
    public class PaymentInfo
    {
        public ProductType ProductType { get; set; }
        public long TransactionId { get; set; }
        public string ProductName { get; set; }
        public long UserDbId { get; set; }
        public PaymentStatusV2 Status { get; set; }
        public PaymentError Error { get; set; }
        public string ErrorDescription { get; set; }
        public string PurchaseData { get; set; }
        public string PurchaseSignature { get; set; }
        public double ProductCost { get; set; }
        public string ProductCostInStore { get; set; }
        public MgapInfo MGapInfo { get; set; }

        public override string ToString()
        {
            return string.Format("PaymentInfo: {0} {1} tran {2} user {3} status {4} error {5}", ProductType, ProductName, TransactionId, UserDbId, Status, Error);
        }
    }
}
