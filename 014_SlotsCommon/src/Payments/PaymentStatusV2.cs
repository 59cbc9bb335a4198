namespace Slots.Common.Payments
{
    public enum PaymentStatusV2
    {
        Pending,
        Cancelled,
        Error,
        Completed,
        Successful,
        PurchaseCanceled,
        ALREADY_PURCHASED,
        SUCCESS,
        USER_CANCEL,
        ERROR,
        ConfirmedByServer,
        ConfirmedByUser,
        DeferredByUser,
        Failed,
        Complete,
        Approved,
        ApprovedAfterCancel,
        Purchased
    }
}
