/*
 * A gift coupon: who sent it, the gift type id and value, a token, and isGiftBackAllowed as an int
 * flag.
 */
namespace Slots.Common.Lobby.Model.Gifts
{
    public class Coupon
    {
        public string senderSnId { get; set; }
        public string senderFirstName { get; set; }
        public string senderLastName { get; set; }
        public int giftTypeId { get; set; }
        public int isGiftBackAllowed { get; set; }
        public string couponToken { get; set; }
        public string giftTypeValue { get; set; }
    }
}
