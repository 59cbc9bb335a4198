/*
 * Declares gift, compensation and friend data fetched through awaited getters and refreshed by the
 * Reload methods. Two events, Invalidate and Updated, notify listeners. Compensation is collected
 * by bonus id and gifts by coupon, and both return a GiftCollectionResult.
 */
namespace BrivaRix.Common.Managers.Gifts
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Slots.Common.Authentication.SocialNetwork;
    using Slots.Common.Lobby.Model.Bonus;
    using Slots.Common.Lobby.Model.Gifts;

    public interface IGiftManager
    {
        Task<GiftCollectionResult> CollectCompensationAsync(int bonusID);
        Task<GiftCollectionResult> CollectGiftAsync(Coupon coupon);
        Task<List<Bonus>> GetCompensationAsync();
        Task<SocialNetworkFriendWithGiftStatus[]> GetFriendsWithGiftStatusesAsync();
        Task<Coupon[]> GetGiftsAsync();

        event Action Invalidate;

        Task ReloadBonuses();
        Task ReloadFriendsForGift();
        Task ReloadGifts();
        void ResetFriends();
        /// <summary>
        /// The params array lets the caller pass any number of receiver ids; the returned Unit
        /// carries no value.
        /// </summary>
        Task<Evtero.Unit> SendGiftAsync(CouponType giftType, params string[] receiverIds);

        event Action Updated;
    }
}
