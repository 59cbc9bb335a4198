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
        VerificationFailed,
        // The server refused the purchase: DosBuyState reads it under this name.
        SessionVerificationFailed = VerificationFailed,
        TokenVerificationFailed,
        VerificationFailedWithNoInfo,
        ReceiptSendingFailed,
        InvalidTransaction,
        SendReceiptFailure,
        GameResultsSendingFailed,
        ProductAlreadyOwned,
        // The store failed: the buyers' popup step (BuyProductStageHelper) reads these as Generic.
        ServiceUnavailable = Generic,
        Other = Generic
    }
}
