using System;

namespace Slots.Common.Payments
{
    public enum PaymentError
    {
        NoError,
        InvalidCurrency,
        AreNotLoaded,
        InsufficientFunds,
        ApiRequestException,
        Generic,
        Blocked,
        MissingScreenOutcome,
        ReplaceProduct,
        Restored,
        RestorePurchaseAlreadyOwned,
        NothingToRestore,
        InProgress,
        PaymentPending,
        GooglePlayStoreOldVersion,
        TokenVerificationFailed,
        VerificationFailedWithNoInfo,
        ReceiptSendingFailed,
        InvalidTransaction,
        SendReceiptFailure,
        GameResultsSendingFailed,
        ProductAlreadyOwned,
        // The store failed: the buyers' popup step (BuyProductStageHelper) reads these as Generic.
        ServiceUnavailable = Generic,
        Other = Generic,
        // The server refused the purchase: the buyers' popup step reads it as Blocked (a failed
        // purchase), DosBuyState under its other name.
        VerificationFailed = Blocked,
        SessionVerificationFailed = VerificationFailed
    }
}
