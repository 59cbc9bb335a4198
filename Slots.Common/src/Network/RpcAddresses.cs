using ApiCommunication.API.Infra.Communicators;
using ApiCommunication.Network;
using Core.Http;

namespace Slots.Common.Network
{
    // Every address of the game server, in one place; nothing else builds an RpcAddress.
    //
    // Wire: each call is a POST of its request model (ApiRequest.*, snake_case members) as JSON to
    // <servers:game_server_url><address>. RequestManager sets session_id and user_id (from the
    // login reply) on every request but Login. The reply is always
    //   {"errorCode": 0, "data": <response model>}    on success (data may be null where marked "no data"),
    //   {"errorCode": <code>, "data": null}          on failure.
    // Codes the client turns into exceptions (RequestManager): -1100 session expired, -1101 and -1103
    // session taken by another login (critical), -1200 maintenance, -1300 account restored on another
    // device; any other nonzero code -> ApiRequestException (jackpot/*: ApiResponseException, and
    // play_minigame hands 36004/36006 back as the reply). A reply that can't be read ->
    // BadResponseException; none at all -> NoResponseException.
    //
    // Models that travel both ways: Coupon (get_coupons and the coupon replies carry it; send,
    // collect and gain send it back in ApiRequest.CouponAction). The enums in requests
    // (BonusAction) go as their numbers. All else goes one way: ApiRequest.* up, the named model down.
    public static class RpcAddresses
    {
        public static readonly IServerCommunicator GameServer = new GameServerCommunicator();

        #region Authentication

        // ApiRequest.Login -> Authentication.Model.LoginResponse (sessionInfo, isNewUser; its own
        // errorCode 1 = a newer client exists, 2 = the client must update)
        public static readonly RpcAddress Login = Post("auth/login.do");
        // ApiRequest.Login (the guid of the anonymous account to merge into the logged-in one) -> no data
        public static readonly RpcAddress Merge = Post("auth/merge.do").WithExpectNullData();
        // ApiRequest.AuthProperties -> no data
        public static readonly RpcAddress UpdateAuthProperties = Post("auth/update_properties.do").WithExpectNullData();
        // ApiRequest.Base -> no data
        public static readonly RpcAddress Logout = Post("auth/logout.do").WithExpectNullData();
        // ApiRequest.Token (token = restore code) -> Authentication.Model.RestoreAccountResponse
        public static readonly RpcAddress RestoreAccount = Post("user/restore_account.do");
        // ApiRequest.Token (token = email) -> no data
        public static readonly RpcAddress SendRestoreToken = Post("user/send_restore_token.do").WithExpectNullData();
        // ApiRequest.Notifications -> no data
        public static readonly RpcAddress SetNotificationsEnabled = Post("user/set_notifications.do").WithExpectNullData();

        #endregion

        #region Lobby

        // ApiRequest.Base -> Lobby.Model.UserInfo.GetUserInfoResponse
        public static readonly RpcAddress GetUserInfo = Post("lobby/get_user_info.do");
        // ApiRequest.Base -> Lobby.Model.Games.GetGamesInfoResponse
        public static readonly RpcAddress GetGamesInfo = Post("lobby/get_games_info.do");
        // ApiRequest.Named (bonus name) -> Lobby.Model.UserInfo.DailyBonusInfoResponse
        public static readonly RpcAddress GetDailyBonusInfo = Post("lobby/get_daily_bonus_info.do");
        // ApiRequest.DailyBonus -> Lobby.Model.Bonus.CollectDailyBonusResponse
        public static readonly RpcAddress CollectDailyBonus = Post("lobby/collect_daily_bonus.do");
        // ApiRequest.Base -> no data (developer cheat: the daily bonus becomes collectable)
        public static readonly RpcAddress DailyBonusCheat = Post("lobby/daily_bonus_cheat.do").WithExpectNullData();
        // ApiRequest.Named (PaymentType name) -> Lobby.Model.Payments.PaymentPage
        public static readonly RpcAddress GetPaymentPage = Post("lobby/get_payment_page.do");
        // ApiRequest.Base -> Lobby.Model.GetRoomsMessage
        public static readonly RpcAddress GetRooms = Post("lobby/get_rooms.do");
        // ApiRequest.Id (room id) -> Lobby.Model.OpenRoomMessage
        public static readonly RpcAddress OpenRoom = Post("lobby/open_room.do");
        // ApiRequest.Named (RateAction name) -> no data
        public static readonly RpcAddress RateApp = Post("lobby/rate_app.do").WithExpectNullData();
        // ApiRequest.Base -> Lobby.Model.InApp.MessageResponse
        public static readonly RpcAddress GetInAppMessages = Post("lobby/get_in_app_messages.do");
        // ApiRequest.Base -> Lobby.Model.UserInfo.UserInfo (its mgapInfo)
        public static readonly RpcAddress GetMgapStatus = Post("lobby/get_mgap_status.do");
        // ApiRequest.Id (transaction id) -> Lobby.Model.Bonus.MGAP.CollectMGapMessage
        public static readonly RpcAddress CollectMgap = Post("lobby/collect_mgap.do");
        // ApiRequest.UserIds (empty: the leaderboard) -> Lobby.Model.Admin.UserHighscoreItem[]
        public static readonly RpcAddress GetHighScores = Post("lobby/get_high_scores.do");
        // ApiRequest.Base -> Lobby.Model.PersonalOffers.GameOffer, or no data when the player has none
        public static readonly RpcAddress GetPersonalOffer = Post("lobby/get_personal_offer.do").WithExpectNullData();

        #endregion

        #region Gifts

        // ApiRequest.Base -> Lobby.Model.Gifts.Coupon[]
        public static readonly RpcAddress GetCoupons = Post("gifts/get_coupons.do");
        // ApiRequest.CreateCoupon -> Lobby.Model.Gifts.CouponMessage
        public static readonly RpcAddress CreateCoupon = Post("gifts/create_coupon.do");
        // ApiRequest.Named (SharingEvent name) -> Lobby.Model.Gifts.CouponMessage
        public static readonly RpcAddress CreateCouponEvent = Post("gifts/create_coupon_event.do");
        // ApiRequest.CouponAction (coupon, receivers) -> no data
        public static readonly RpcAddress SendCoupon = Post("gifts/send_coupon.do").WithExpectNullData();
        // ApiRequest.CouponAction (coupon) -> no data
        public static readonly RpcAddress CollectCoupon = Post("gifts/collect_coupon.do").WithExpectNullData();
        // ApiRequest.CouponAction (coupon) -> Lobby.Model.Gifts.CouponMessage
        public static readonly RpcAddress GainCoupon = Post("gifts/gain_coupon.do");
        // ApiRequest.Base -> string[] (user_sn_ids that got a gift today)
        public static readonly RpcAddress GetTodayReceivers = Post("gifts/get_today_receivers.do");

        #endregion

        #region Bonuses

        // ApiRequest.Base -> Lobby.Model.Bonus.UserBonusesResponse
        public static readonly RpcAddress GetUserBonuses = Post("bonus/get_user_bonuses.do");
        // ApiRequest.CollectBonus -> Lobby.Model.Bonus.CollectBonusResponse
        public static readonly RpcAddress CollectUserBonus = Post("bonus/collect_user_bonus.do");
        // ApiRequest.Base -> Lobby.Model.Bonus.CreateBonusResponse
        public static readonly RpcAddress CreateMysteryGift = Post("bonus/create_mystery_gift.do");
        // ApiRequest.Base -> Lobby.Model.Bonus.MysteryGiftLevelResponse
        public static readonly RpcAddress GetMysteryGiftLevel = Post("bonus/get_mystery_gift_level.do");
        // ApiRequest.Named (bonus type) -> Lobby.Model.Bonus.SuperBonusInfoResponse
        public static readonly RpcAddress GetSuperBonusInfo = Post("bonus/get_super_bonus_info.do");
        // ApiRequest.Base -> Lobby.Model.Bonus.Info.SpinSuperBonusResponse
        public static readonly RpcAddress SpinSuperBonus = Post("bonus/spin_super_bonus.do");
        // ApiRequest.Base -> Lobby.Model.Bonus.Info.SpinSuperBonusResponse
        public static readonly RpcAddress RespinSuperBonus = Post("bonus/respin_super_bonus.do");
        // ApiRequest.Base -> Lobby.Model.Bonus.BonusRecoveryInfoResponse
        public static readonly RpcAddress GetBonusRecoveryInfo = Post("bonus/get_bonus_recovery_info.do");

        #endregion

        #region Game

        // ApiRequest.Game -> Plugin.Model.StartGameResponse
        public static readonly RpcAddress StartGame = Post("game/start_game.do");
        // ApiRequest.Spin -> Plugin.Model.SpinGameResponse (the caller's type argument; the reply is one)
        public static readonly RpcAddress Spin = Post("game/spin.do");
        // ApiRequest.BonusStep -> Plugin.Model.BonusLevelResponse or ScatterMiniGameMessage (the caller's type argument)
        public static readonly RpcAddress BonusAction = Post("game/bonus_action.do");
        // ApiRequest.Game -> Plugin.Model.StartGameResponse
        public static readonly RpcAddress CancelBonusRestore = Post("game/cancel_bonus_restore.do");
        // ApiRequest.Game -> Plugin.Model.UserDonResponse
        public static readonly RpcAddress DonStart = Post("game/don_start.do");
        // ApiRequest.DonSpin -> Plugin.Model.UserDonResponse
        public static readonly RpcAddress DonSpin = Post("game/don_spin.do");
        // ApiRequest.Game -> Plugin.Model.UserDonResponse
        public static readonly RpcAddress DonCollect = Post("game/don_collect.do");
        // ApiRequest.Base -> Lobby.Model.DepositBox.DepositBoxDataResponse
        public static readonly RpcAddress GetDepositBoxData = Post("depositbox/get_data.do");

        #endregion

        #region Double or nothing (DOS)

        // ApiRequest.Base -> Lobby.Model.DOS.DOSStartResponse
        public static readonly RpcAddress DosStart = Post("dos/start.do");
        // ApiRequest.DosBet -> Lobby.Model.DOS.DosBetResponse
        public static readonly RpcAddress DosBet = Post("dos/bet.do");
        // ApiRequest.Base -> Lobby.Model.DOS.DOSCollectResponse
        public static readonly RpcAddress DosCollect = Post("dos/collect.do");
        // ApiRequest.Base -> Lobby.Model.DOS.DOSCollectResponse
        public static readonly RpcAddress DosClose = Post("dos/close.do");
        // ApiRequest.Base -> Lobby.Model.DOS.DOSRecoveryResponse
        public static readonly RpcAddress DosCheckRecovery = Post("dos/check_recovery.do");

        #endregion

        #region Contests

        // ApiRequest.Base -> Lobby.Model.Contests.Response.ContestsSettingsResponse
        public static readonly RpcAddress GetContestSettings = Post("contests/get_settings.do");
        // ApiRequest.Contest (level, game_sub_type_id) -> List<ContestUserListDto>
        public static readonly RpcAddress GetContestsList = Post("contests/get_contests_list.do");
        // ApiRequest.Contest -> Lobby.Model.Contests.Response.ContestInfoResponseDto
        public static readonly RpcAddress GetContestInfo = Post("contests/get_contest_info.do");
        // ApiRequest.Base -> List<WinningHistoryItemDto>
        public static readonly RpcAddress GetContestWinnings = Post("contests/get_winnings.do");

        #endregion

        #region Jackpot

        // ApiRequest.Base -> API.Model.Jackpot.JackpotsDto
        public static readonly RpcAddress GetJackpots = Post("jackpot/get_jackpots.do");
        // ApiRequest.Token (jackpot token) -> API.Model.Jackpot.JackpotCreateMinigameResponse
        public static readonly RpcAddress CreateJackpotMinigame = Post("jackpot/create_minigame.do");
        // ApiRequest.Minigame -> API.Model.Jackpot.JackpotPlayMinigameResponse
        public static readonly RpcAddress PlayJackpotMinigame = Post("jackpot/play_minigame.do");

        #endregion

        #region Server state

        // ApiRequest.Base -> no data; errorCode -1200 while the server is in maintenance
        public static readonly RpcAddress CheckMaintenance = Post("server/check_maintenance.do").WithExpectNullData();

        #endregion

        private static RpcAddress Post(string method)
        {
            return new RpcAddress(GameServer, method, RequestPlacement.Body);
        }
    }
}
