namespace Slots.Common.Payments
{
    /// <summary>
    /// The readers name one outcome in several ways; the names of one outcome share its value.
    /// </summary>
    public enum PaymentStatusV2
    {
        Pending,
        Cancelled,
        Failed,
        Completed,
        ALREADY_PURCHASED,
        Purchased,
        Error = Failed,
        ERROR = Failed,
        PurchaseCanceled = Cancelled,
        USER_CANCEL = Cancelled,
        DeferredByUser = Cancelled,
        Successful = Completed,
        SUCCESS = Completed,
        Complete = Completed,
        ConfirmedByServer = Completed,
        ConfirmedByUser = Completed,
        Approved = Completed,
        ApprovedAfterCancel = Completed
    }
}
