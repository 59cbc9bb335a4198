/*
 * Outcomes of collecting a gift; Success is 0 and is the default, and the six other members are
 * failure reasons.
 */
namespace BrivaRix.Common.Managers.Gifts
{
    public enum GiftCollectionResultType
    {
        Success,
        AlreadyCollected,
        CouldNotBeCollected,
        CouponExpiredRemoved,
        UnknownCoupon,
        MaxCountExeeded,
        CouponCouldNotBeCollectedToday
    }
}
