/*
 * The lobby calls that other code depends on: the user's info, coupons to create, send, collect
 * and gain, today's receivers, and the high scores for the given userSnIds. LobbyService
 * implements it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Lobby.Model.Admin;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Lobby.Model.UserInfo;

namespace Slots.Common.Lobby
{
    public interface ILobbyService
    {
        Task<GetUserInfoResponse> GetUserInfoAsync();

        Task<Coupon[]> GetCouponsAsync();

        Task<CouponMessage> CreateCouponAsync(int giftTypeId, bool promo);

        Task SendCoupon(Coupon coupon, string[] receivers);

        Task CollectCoupon(Coupon coupon);

        Task<CouponMessage> GainCoupon(Coupon coupon);

        Task<string[]> GetTodayRecievers();

        Task<IEnumerable<UserHighscoreItem>> GetHighScores(params string[] userSnIds);
    }
}
