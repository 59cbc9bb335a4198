/*
 * Holds the outcome of collecting a gift: a result type and amount set by the constructor, plus a
 * coupon type left at its default unless assigned.
 */
using Slots.Common.Lobby.Model.Gifts;

namespace BrivaRix.Common.Managers.Gifts
{
    public class GiftCollectionResult
    {
        public GiftCollectionResult(GiftCollectionResultType resultType, decimal amount)
        {
            ResultType = resultType;
            Amount = amount;
        }

        public CouponType CouponType { get; set; }

        public GiftCollectionResultType ResultType { get; set; }

        public decimal Amount { get; set; }
    }
}
