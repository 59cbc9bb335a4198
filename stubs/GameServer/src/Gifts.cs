// Game server stand-in (see Server): the server's gift coupons between players and shared promo links.
using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Lobby.Model.Gifts;

namespace GameServer
{
    /// <summary>
    /// Gift coupons between players: a coupon is created by its sender, sent to other players'
    /// inboxes (by their social ids), collected from the inbox and then gained, which pays its
    /// coins (a free spins coupon gives its gift free spins instead). A promo coupon (shared as a
    /// link) is collected by its token, once by each other player. Refusals carry the app's coupon
    /// error codes.
    /// </summary>
    public class Gifts
    {
        // The codes GiftManager reads.
        private const long UnknownCoupon = 1001;
        private const long AlreadyCollected = 1007;
        private const long CoinsPerSenderLevel = 1000;
        private const int FreeSpinsPerGift = 10;

        private readonly Dictionary<string, Coupon> _created = new Dictionary<string, Coupon>();
        private readonly Dictionary<User, List<Coupon>> _inboxes = new Dictionary<User, List<Coupon>>();
        private readonly Dictionary<User, List<Coupon>> _collected = new Dictionary<User, List<Coupon>>();
        private readonly HashSet<string> _gained = new HashSet<string>();
        private readonly HashSet<string> _promos = new HashSet<string>();
        private readonly Dictionary<User, HashSet<string>> _receiversToday = new Dictionary<User, HashSet<string>>();
        private DateTime _today = DateTime.UtcNow.Date;

        public CouponMessage Create(User sender, int giftTypeId, bool promo = false)
        {
            var coupon = new Coupon
            {
                senderSnId = sender.SnId,
                senderFirstName = sender.FirstName,
                senderLastName = sender.LastName,
                giftTypeId = giftTypeId,
                isGiftBackAllowed = 1,
                couponToken = Guid.NewGuid().ToString("N"),
                giftTypeValue = giftTypeId == (int)CouponType.FreeSpins ? FreeSpinsPerGift.ToString() : (CoinsPerSenderLevel * sender.Level).ToString()
            };
            _created[coupon.couponToken] = coupon;
            if (promo)
            {
                _promos.Add(coupon.couponToken);
            }
            return new CouponMessage { couponTypeId = giftTypeId, coupon = coupon };
        }

        /// <summary>
        /// Puts the sender's coupon in each receiver's inbox; receivers the server does not know are
        /// passed over.
        /// </summary>
        public void Send(User sender, Coupon coupon, IEnumerable<string> receiverSnIds, IEnumerable<User> users)
        {
            Coupon created;
            if (coupon == null || coupon.couponToken == null || !_created.TryGetValue(coupon.couponToken, out created) || created.senderSnId != sender.SnId)
            {
                throw new ServerError(UnknownCoupon, "no such coupon of the sender");
            }
            var receivers = ReceiversToday(sender);
            foreach (var snId in receiverSnIds ?? new string[0])
            {
                var receiver = users.FirstOrDefault(u => u.SnId == snId && u != sender);
                if (receiver != null)
                {
                    List(_inboxes, receiver).Add(created);
                    receivers.Add(snId);
                }
            }
        }

        public Coupon[] Inbox(User user)
        {
            return List(_inboxes, user).ToArray();
        }

        public void Collect(User user, Coupon coupon)
        {
            var inbox = List(_inboxes, user);
            var found = inbox.FirstOrDefault(c => coupon != null && c.couponToken == coupon.couponToken);
            if (found == null && coupon != null && coupon.couponToken != null && _promos.Contains(coupon.couponToken)
                && _created[coupon.couponToken].senderSnId != user.SnId && !List(_collected, user).Any(c => c.couponToken == coupon.couponToken))
            {
                inbox.Add(found = _created[coupon.couponToken]);
            }
            if (found == null)
            {
                throw new ServerError(List(_collected, user).Any(c => coupon != null && c.couponToken == coupon.couponToken) ? AlreadyCollected : UnknownCoupon, "coupon not in the inbox");
            }
            inbox.Remove(found);
            List(_collected, user).Add(found);
        }

        /// <summary>
        /// A collected coupon pays its coins, or gives its free spins, once.
        /// </summary>
        public CouponMessage Gain(User user, Coupon coupon)
        {
            var found = List(_collected, user).FirstOrDefault(c => coupon != null && c.couponToken == coupon.couponToken);
            if (found == null)
            {
                throw new ServerError(UnknownCoupon, "coupon not collected");
            }
            if (!_gained.Add(user.Id + "/" + found.couponToken))
            {
                throw new ServerError(AlreadyCollected, "coupon already gained");
            }
            if (found.giftTypeId == (int)CouponType.FreeSpins)
            {
                user.GiftFreeSpins += int.Parse(found.giftTypeValue);
            }
            else
            {
                user.Balance += long.Parse(found.giftTypeValue);
            }
            return new CouponMessage { couponTypeId = found.giftTypeId, coupon = found };
        }

        public string[] TodayReceivers(User sender)
        {
            return ReceiversToday(sender).ToArray();
        }

        private HashSet<string> ReceiversToday(User sender)
        {
            if (_today != DateTime.UtcNow.Date)
            {
                _today = DateTime.UtcNow.Date;
                _receiversToday.Clear();
            }
            HashSet<string> receivers;
            if (!_receiversToday.TryGetValue(sender, out receivers))
            {
                _receiversToday[sender] = receivers = new HashSet<string>();
            }
            return receivers;
        }

        private static List<Coupon> List(Dictionary<User, List<Coupon>> lists, User user)
        {
            List<Coupon> list;
            if (!lists.TryGetValue(user, out list))
            {
                lists[user] = list = new List<Coupon>();
            }
            return list;
        }
    }
}
