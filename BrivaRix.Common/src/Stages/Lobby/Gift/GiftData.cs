/*
 * Holds one gift's display and bonus details as plain settable properties filled by the caller.
 * Two values are resolved on demand instead: the avatar URI through the size-to-string delegate,
 * and the user's level read from the game session.
 */
using System;
using Evtero;
using Slots.Common;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Lobby.Model.UserInfo;

namespace BrivaRix.Common.Stages.Lobby.Gift
{
    public class GiftData
    {
        private readonly Func<Size, string> _avatarUriFunc;
        private readonly GameSession _gameSession;

        public GiftData(Func<Size, string> avatarUriFunc, GameSession gameSession)
        {
            _avatarUriFunc = avatarUriFunc;
            _gameSession = gameSession;
        }

        public string GetAvatarUri(Size size)
        {
            return _avatarUriFunc(size);
        }

        /// <summary>
        /// Not cached: each read goes to the session, so it gives the level at the time of the
        /// read.
        /// </summary>
        public UserLevel UserLevelInfo { get { return _gameSession.UserLevel; } }

        public Coupon RawCoupon { get; set; }

        public string Name { get; set; }

        public GiftState State { get; set; }

        public CouponType CouponType { get; set; }

        public string SenderId { get; set; }

        public bool BonusServiceManaged { get; set; }

        public double BonusValue { get; set; }

        public int BonusID { get; set; }
    }
}
