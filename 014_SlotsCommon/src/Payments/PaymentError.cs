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
        SessionVerificationFailed,
        TokenVerificationFailed,
        VerificationFailed,
        VerificationFailedWithNoInfo,
        ReceiptSendingFailed,
        InvalidTransaction,
        SendReceiptFailure,
        GameResultsSendingFailed,
        ServiceUnavailable,
        ProductAlreadyOwned,
        Other
    }
}
