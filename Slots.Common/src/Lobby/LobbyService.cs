/*
 * Sends the lobby's RPCs through the request manager, with one address and one request shape per
 * method. Three loaders also store what they get in the shared game session: the user info, the
 * games info and the daily bonus info. Only the user info load posts an event. All other methods
 * return the request manager's task directly, so errors and replies pass to the caller untouched.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Events;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Admin;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Bonus.MGAP;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;

namespace Slots.Common.Lobby
{
    /// <summary>
    /// The lobby's requests: the user, the games, rooms, daily bonus, payments pages, in-app
    /// messages, gifts and high scores.
    /// </summary>
    public class LobbyService : ILobbyService
    {
        private readonly RequestManager _requestManager;
        /// <summary>
        /// This is the concrete session because UpdateData and the setters for UserInfo, GamesInfo
        /// and DailyBonusInfo are not part of IGameSession.
        /// </summary>
        private readonly GameSession _gameSession;
        private readonly IEventAggregator _eventAggregator;

        public LobbyService(RequestManager requestManager, GameSession gameSession, IEventAggregator eventAggregator)
        {
            _requestManager = requestManager;
            _gameSession = gameSession;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Also keeps the user info, level and coins in the session, and tells the listeners.
        /// </summary>
        public async Task<GetUserInfoResponse> GetUserInfoAsync()
        {
            // UserInfo is set first, which also takes the double-XP end time. UpdateData then
            // replaces the coins with the server balance, raising CoinsChanged, and raises
            // LevelChanged only if the level moved. The event goes out last, once the session is
            // up to date.
            var response = await _requestManager.MakeRequest<GetUserInfoResponse>(RpcAddresses.GetUserInfo, new ApiRequest.Base());
            _gameSession.UserInfo = response.userInfo;
            _gameSession.UpdateData(response.userLevel, response.userStatus);
            _eventAggregator.SendMessageAsync(new UserInfoLoadedEvent(response));
            return response;
        }

        /// <summary>
        /// Also keeps the games info in the session.
        /// </summary>
        public async Task<GetGamesInfoResponse> GetGamesInfoAsync()
        {
            var response = await _requestManager.MakeRequest<GetGamesInfoResponse>(RpcAddresses.GetGamesInfo, new ApiRequest.Base());
            // Stored even when null, and it replaces the previous games info.
            _gameSession.GamesInfo = response;
            return response;
        }

        /// <summary>
        /// Also keeps the daily bonus info in the session.
        /// </summary>
        public async Task<DailyBonusInfoResponse> GetDailyBonusInfoAsync(string bonusName)
        {
            var response = await _requestManager.MakeRequest<DailyBonusInfoResponse>(RpcAddresses.GetDailyBonusInfo, new ApiRequest.Named { name = bonusName });
            // Stored even when null, and it replaces the previous daily bonus info.
            _gameSession.DailyBonusInfo = response;
            return response;
        }

        public Task<CollectDailyBonusResponse> CollectDailyBonusInfoAsync(string bonusName, int friendsCount)
        {
            // Unlike the info load, collecting stores nothing in the session and posts no event.
            return _requestManager.MakeRequest<CollectDailyBonusResponse>(RpcAddresses.CollectDailyBonus, new ApiRequest.DailyBonus { name = bonusName, friends_count = friendsCount });
        }

        public Task<object> SendDailyBonusCheatAsync()
        {
            // The reply is typed as object, so no fields are read from it here.
            return _requestManager.MakeRequest<object>(RpcAddresses.DailyBonusCheat, new ApiRequest.Base());
        }

        public Task<PaymentPage> GetPaymentPageAsync(PaymentType paymentType = PaymentType.IAP)
        {
            // The member's ToString name is sent as the page name, and IAP is used when none is
            // given. ToString ignores any Value attribute, because the String() extension is not
            // called.
            return _requestManager.MakeRequest<PaymentPage>(RpcAddresses.GetPaymentPage, new ApiRequest.Named { name = paymentType.ToString() });
        }

        public Task<GetRoomsMessage> GetRoomsAsync()
        {
            return _requestManager.MakeRequest<GetRoomsMessage>(RpcAddresses.GetRooms, new ApiRequest.Base());
        }

        public Task<OpenRoomMessage> OpenRoomAsync(int roomId)
        {
            return _requestManager.MakeRequest<OpenRoomMessage>(RpcAddresses.OpenRoom, new ApiRequest.Id { id = roomId });
        }

        public Task<object> RateAppAsync(RateAction action)
        {
            // The action is sent by its ToString name, as with the payment page.
            return _requestManager.MakeRequest<object>(RpcAddresses.RateApp, new ApiRequest.Named { name = action.ToString() });
        }

        public Task<MessageResponse> GetInAppMessagesAsync()
        {
            return _requestManager.MakeRequest<MessageResponse>(RpcAddresses.GetInAppMessages, new ApiRequest.Base());
        }

        public Task<UserInfo> GetMgapStatusAsync()
        {
            // The MGAP status comes back in the UserInfo shape but is not stored in the session,
            // unlike in GetUserInfoAsync.
            return _requestManager.MakeRequest<UserInfo>(RpcAddresses.GetMgapStatus, new ApiRequest.Base());
        }

        public Task<CollectMGapMessage> CollectMGapAsync(long transactionId)
        {
            // The transaction id uses the same Id request shape as a room id.
            return _requestManager.MakeRequest<CollectMGapMessage>(RpcAddresses.CollectMgap, new ApiRequest.Id { id = transactionId });
        }

        public async Task<IEnumerable<UserHighscoreItem>> GetHighScores(params string[] userSnIds)
        {
            // params lets callers pass ids one by one or as an array; with no arguments an empty
            // array is sent. The array reply is awaited so that it can be returned as IEnumerable.
            return await _requestManager.MakeRequest<UserHighscoreItem[]>(RpcAddresses.GetHighScores, new ApiRequest.UserIds { user_sn_ids = userSnIds });
        }

        public Task<Coupon[]> GetCouponsAsync()
        {
            return _requestManager.MakeRequest<Coupon[]>(RpcAddresses.GetCoupons, new ApiRequest.Base());
        }

        public Task<CouponMessage> CreateCouponAsync(int giftTypeId, bool promo)
        {
            return _requestManager.MakeRequest<CouponMessage>(RpcAddresses.CreateCoupon, new ApiRequest.CreateCoupon { gift_type_id = giftTypeId, promo = promo });
        }

        public Task<CouponMessage> CreateCouponEventAsync(SharingEvent sharingEvent)
        {
            // The sharing event is sent by its ToString name.
            return _requestManager.MakeRequest<CouponMessage>(RpcAddresses.CreateCouponEvent, new ApiRequest.Named { name = sharingEvent.ToString() });
        }

        public Task SendCoupon(Coupon coupon, string[] receivers)
        {
            // Send and collect both discard the reply and return a plain Task. Collect leaves the
            // receivers unset.
            return _requestManager.MakeRequest<object>(RpcAddresses.SendCoupon, new ApiRequest.CouponAction { coupon = coupon, receivers = receivers });
        }

        public Task CollectCoupon(Coupon coupon)
        {
            return _requestManager.MakeRequest<object>(RpcAddresses.CollectCoupon, new ApiRequest.CouponAction { coupon = coupon });
        }

        public Task<CouponMessage> GainCoupon(Coupon coupon)
        {
            // Uses the same request shape as collect, but returns the coupon message reply.
            return _requestManager.MakeRequest<CouponMessage>(RpcAddresses.GainCoupon, new ApiRequest.CouponAction { coupon = coupon });
        }

        public Task<string[]> GetTodayRecievers()
        {
            return _requestManager.MakeRequest<string[]>(RpcAddresses.GetTodayReceivers, new ApiRequest.Base());
        }
    }
}
