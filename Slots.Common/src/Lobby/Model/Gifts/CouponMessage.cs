/*
 * Wraps one coupon together with its coupon type id.
 */
namespace Slots.Common.Lobby.Model.Gifts
{
    public class CouponMessage
    {
        public int couponTypeId { get; set; }
        public Coupon coupon { get; set; }
    }
}
