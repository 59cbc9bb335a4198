/*
 * Keeps the player's gift and compensation data in three polling caches, and turns send and
 * collect requests into lobby, bonus and social-network calls. Friends with gift status refresh
 * every 10 minutes; incoming gift coupons and compensation bonuses refresh every 30 seconds, and
 * only those two raise Updated. The set of friends already gifted is shared state. Sending adds to
 * it optimistically and a failed send removes from it. A friends reload replaces it with the
 * server's list for today, and reading gifts uses it to switch off gift-back on coupons from those
 * friends. Collect methods map service errors to a GiftCollectionResult, while session-level
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Exceptions;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Admin;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Utils;
using XLog;

namespace BrivaRix.Common.Managers.Gifts
{
    public class GiftManager : IGiftManager
    {
        private static readonly Logger Log =
            LogManager.Default.GetLogger(typeof(GiftManager).Name);

        /// <summary>
        /// Maximum number of friend ids per GetHighScores request; for example, 1200 friends are
        /// sent as three requests of 500, 500 and 200.
        /// </summary>
        private const int HIGH_SCORES_LIMIT = 500;

        private readonly TimeSpan _giftsPollingInterval =
            TimeSpan.FromSeconds(30);

        private readonly TimeSpan _friendsWithGiftStatusPollingInterval =
            TimeSpan.FromMinutes(10);

        private readonly GameSession _gameSession;
        private readonly UserSettings _userSettings;
        private readonly ILobbyService _lobbyService;
        private readonly ISocialService _socialService;
        private readonly IBonusService _bonusService;
        private readonly CacheWithPolling _socialFriendsWithGiftStatusesCache;
        private readonly CacheWithPolling _giftsCache;
        private readonly CacheWithPolling _compensationBonusCache;
        /// <summary>
        /// Social ids the player has gifted, compared against coupon senderSnId in GetGiftsAsync.
        /// It is replaced wholesale on each friends reload, so local additions last only until the
        /// next reload.
        /// </summary>
        private HashSet<string> _giftRecievers = new HashSet<string>();

        public event Action Updated = () => { };

        public event Action Invalidate = () => { };

        public GiftManager(
            UserSettings userSettings,
            ILobbyService lobbyService,
            ISocialService socialService,
            IBonusService bonusService,
            GameSession gameSession)
        {
            _userSettings = userSettings;
            _lobbyService = lobbyService;
            _socialService = socialService;
            _bonusService = bonusService;
            _gameSession = gameSession;

            _socialFriendsWithGiftStatusesCache =
                new CacheWithPolling(_friendsWithGiftStatusPollingInterval);
            _socialFriendsWithGiftStatusesCache
                .SetLoaderFunc<SocialNetworkFriendWithGiftStatus[]>(
                    ReloadFriendsWithGiftStatusesAsync);

            _giftsCache = new CacheWithPolling(_giftsPollingInterval);
            _giftsCache.SetLoaderFunc<Slots.Common.Lobby.Model.Gifts.Coupon[]>(
                ReloadGiftsAsync);
            // Cache refreshes are forwarded to this manager's Updated event; the friends cache is
            // not wired to it.
            _giftsCache.Updated += _ => Updated();

            _compensationBonusCache = new CacheWithPolling(_giftsPollingInterval);
            _compensationBonusCache.SetLoaderFunc<List<Bonus>>(
                ReloadCompensationAsync);
            _compensationBonusCache.Updated += _ => Updated();
        }

        public async Task<Unit> SendGiftAsync(
            CouponType giftType, params string[] receiverIds)
        {
            Analytics.Instance.GiftSend();

            // Receivers are processed in batches sized by the social service's batch limit; each
            // batch gets its own coupon and its own social send.
            var batches = receiverIds.Chunk(_socialService.AllPermissions.LimitForBatch);
            foreach (var receiverIdsBatch in batches)
            {
                // Starts as an empty array so the rollback in the catch block can still run when
                // loading the friend statuses itself fails.
                var friends = new SocialNetworkFriendWithGiftStatus[0];
                try
                {
                    friends = await this.GetFriendsWithGiftStatusesAsync();
                    foreach (var receiverId in receiverIdsBatch)
                    {
                        // Marked as gifted before any server call so the UI reflects the send at
                        // once; the AppException handler below undoes this for the batch.
                        _giftRecievers.Add(receiverId);
                        MarkAsReceivedGift(receiverId, true, friends);
                    }

                    var couponMessage =
                        await _lobbyService.CreateCouponAsync((int)giftType, false);

                    var receiversArray = receiverIdsBatch.ToArray();
                    await _lobbyService.SendCoupon(
                        couponMessage.coupon, receiversArray);

                    // A social-network failure is only logged, and break stops all remaining
                    // batches. The coupon for this batch has already been sent and its receivers
                    // stay marked, and GiftSendOk is not recorded.
                    try
                    {
                        await _socialService.SendGift(
                            giftType,
                            string.Format(
                                "Gift for you on {0}, enjoy!",
                                "Wild Luck Casino"),
                            false,
                            receiversArray);
                    }
                    catch (SocialNetworkException ex)
                    {
                        Log.Error("Sending invite to app while sending gift FAIL", ex);
                        break;
                    }

                    Analytics.Instance.GiftSendOk();
                }
                catch (AppException ex)
                {
                    Log.Error("Sending gift FAIL", ex);

                    Analytics.Instance.GiftSendFailed();
                    // Rolls back the optimistic marking for the failing batch only; batches that
                    // already succeeded keep their marks. The exception is then rethrown to the
                    // caller.
                    foreach (var receiverId in receiverIdsBatch)
                    {
                        _giftRecievers.Remove(receiverId);
                        MarkAsReceivedGift(receiverId, false, friends);
                    }

                    throw;
                }
            }
            return Unit.Nothing;
        }

        public async Task ReloadBonuses()
        {
            try
            {
                await _compensationBonusCache.ForceReload();
            }
            catch (AppException ex)
            {
                Log.Error("ReloadBonus FAILD", ex);
            }
        }

        public async Task ReloadGifts()
        {
            // Without the friends permission the method returns early, and the gifts cache keeps
            // whatever it held before.
            var hasFriendsPermission = await _socialService.IsPermissionsGranted(new List<string>
            {
                _socialService.AllPermissions.Friends
            });

            if (!hasFriendsPermission) return;

            try
            {
                // Reload failures of type AppException are logged and swallowed, so callers of the
                // Reload methods do not see them.
                await _giftsCache.ForceReload();
            }
            catch (AppException ex)
            {
                Log.Error("ReloadGifts FAILED", ex);
            }
        }

        public async Task ReloadFriendsForGift()
        {
            try
            {
                await _socialFriendsWithGiftStatusesCache.ForceReload();
            }
            catch (AppException ex)
            {
                Log.Error("Reload friends for gifts FAILED", ex);
            }
        }

        public void ResetFriends()
        {
            _socialFriendsWithGiftStatusesCache.Reset();
        }

        public async Task<List<Bonus>> GetCompensationAsync()
        {
            // Compensation is only read for an authenticated session; otherwise an empty list is
            // returned without touching the cache.
            if (_gameSession.AuthenticationState !=
                Slots.Common.Authentication.Flow.AuthenticationState.Authenticated)
            {
                return new List<Bonus>();
            }

            // A null result from the cache becomes an empty list, so callers never receive null.
            return await _compensationBonusCache
                .GetItemsAsync<List<Bonus>>() ?? new List<Bonus>();
        }

        public async Task<Slots.Common.Lobby.Model.Gifts.Coupon[]> GetGiftsAsync()
        {
            if (_gameSession.AuthenticationState !=
                Slots.Common.Authentication.Flow.AuthenticationState.Authenticated)
            {
                return new Slots.Common.Lobby.Model.Gifts.Coupon[0];
            }

            var gifts = await _giftsCache.GetItemsAsync<Slots.Common.Lobby.Model.Gifts.Coupon[]>();
            if (gifts == null)
            {
                return new Slots.Common.Lobby.Model.Gifts.Coupon[0];
            }

            // Inner join of coupons against the gifted-friends set: because the set holds unique
            // ids, each coupon whose sender the player already gifted is visited once.
            foreach (
                var gift in
                    gifts.Join(
                        _giftRecievers,
                        gift => gift.senderSnId,
                        receiver => receiver,
                        (gift, receiver) => gift))
            {
                // Gift-back is switched off on the coupons themselves, so the returned array
                // carries the changed flag.
                if (gift.isGiftBackAllowed == 1) gift.isGiftBackAllowed = 0;
            }

            return gifts;
        }

        public async Task<GiftCollectionResult> CollectCompensationAsync(
            int bonusID)
        {
            Analytics.Instance.CollectCompensation();

            try
            {
                var response =
                    await _bonusService.CollectUserBonusAsync(
                        bonusID, string.Empty);

                if (response != null)
                {
                    Analytics.Instance.CollectCompensationOk();

                    return new GiftCollectionResult(
						GiftCollectionResultType.Success, response.bonusValue);
                }
            }
            catch (MaintenanceModeException)
            {
                // These session-level exceptions are listed before the broader handlers so that,
                // whatever their base type, they propagate instead of becoming a
                // CouldNotBeCollected result.
                throw;
            }
            catch (SessionLostException)
            {
                throw;
            }
            catch (NoResponseException)
            {
                throw;
            }
            catch (AccountRestoredOnAnotherDeviceException)
            {
                throw;
            }
            catch (ApiRequestException ex)
            {
                // API errors are logged with their code and reported to the caller as
                // CouldNotBeCollected rather than thrown.
                Log.Warn(string.Format(
                    "CollectCompensationAsync failed with error code: {0}",
                    ex.ErrorCode));

                Analytics.Instance.CollectCompensationFail();

                return new GiftCollectionResult(
					GiftCollectionResultType.CouldNotBeCollected, 0);
            }
            catch (AppException)
            {
                Analytics.Instance.CollectCompensationFail();
            }

            // Reached when the bonus service returned null or another AppException was caught; a
            // null response records no failure analytics.
            return new GiftCollectionResult(
				GiftCollectionResultType.CouldNotBeCollected, 0);
        }

        public async Task<GiftCollectionResult> CollectGiftAsync(
            Slots.Common.Lobby.Model.Gifts.Coupon coupon)
        {
            Analytics.Instance.CollectGift();
            try
            {
                // The coupon is collected first and then gained; the gain response supplies both
                // the value and the type of the result.
                await _lobbyService.CollectCoupon(coupon);
                var gainCouponResult = await _lobbyService.GainCoupon(coupon);


                decimal couponValue = 0;
                // The value is parsed with the invariant culture and any number style, so "12.5"
                // gives 12.5; an unparsable string leaves couponValue at 0 and the result is still
                // Success.
                decimal.TryParse(gainCouponResult.coupon.giftTypeValue,
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out couponValue);

                Analytics.Instance.CollectGiftOk();
                return new GiftCollectionResult(
	                GiftCollectionResultType.Success,
	                couponValue)
	            {
                    CouponType = (CouponType)gainCouponResult.coupon.giftTypeId
                };
            }
            catch (MaintenanceModeException)
            {
                throw;
            }
            catch (SessionLostException)
            {
                throw;
            }
            catch (NoResponseException)
            {
                throw;
            }
            catch (AccountRestoredOnAnotherDeviceException)
            {
                throw;
            }
            catch (ApiRequestException ex)
            {
                Log.Warn(string.Format(
                    "CollectGiftAsync failed with error code: {0}", ex.ErrorCode));

                Analytics.Instance.CollectGiftFailed();

                // Known server error codes map to specific result types; 1004, 1005, 1006, 1008
                // and any unlisted code fall to the default case.
                switch (ex.ErrorCode)
                {
                    case 1007:
                        return new GiftCollectionResult(
								GiftCollectionResultType.AlreadyCollected, 0);
                    case 1002:
                        return new GiftCollectionResult(
							GiftCollectionResultType.CouponExpiredRemoved, 0);
                    case 1003:
                        return new GiftCollectionResult(
								GiftCollectionResultType.MaxCountExeeded, 0);
					case 1009:
		                return new GiftCollectionResult(
								GiftCollectionResultType.CouponCouldNotBeCollectedToday, 0);
                    case 1001:
                        return new GiftCollectionResult(
                                GiftCollectionResultType.UnknownCoupon, 0);
                    case 1004:
                    case 1005:
                    case 1006:
                    case 1008:
                    default:
                        return new GiftCollectionResult(
							GiftCollectionResultType.CouldNotBeCollected, 0);
                }
            }
            catch (AppException)
            {
                Analytics.Instance.CollectGiftFailed();
            }

            // Reached only after a non-API AppException, which is counted as a failure but not
            // logged here.
            return new GiftCollectionResult(
				GiftCollectionResultType.CouldNotBeCollected, 0);
        }

        public Task<SocialNetworkFriendWithGiftStatus[]> GetFriendsWithGiftStatusesAsync()
        {
            return _socialFriendsWithGiftStatusesCache
                .GetItemsAsync<SocialNetworkFriendWithGiftStatus[]>();
        }

        private async Task<List<Bonus>> ReloadCompensationAsync()
        {
            try
            {
                var response = await _bonusService.GetUserBonusesAsync();
                // A response without a bonus list yields null, which GetCompensationAsync turns
                // into an empty list.
                if (response.userBonuses == null)
                {
                    return null;
                }

                // Only bonuses whose type string is exactly "COMPENSATION" are kept; all other
                // bonus types are dropped.
                return response.userBonuses
                    .Where(b => b.bonusType == "COMPENSATION")
                    .ToList();
            }
            catch (Exception ex)
            {
                // Every exception is logged and rethrown, so a failed reload surfaces through the
                // cache rather than producing an empty result.
                Log.Error("ReloadCompensationAsync FAIL", ex);
                throw;
            }
        }

        private async Task<Slots.Common.Lobby.Model.Gifts.Coupon[]> ReloadGiftsAsync()
        {
            try
            {
                // Keeps coupons of supported gift types whose sender is one of the player's
                // current social friends. The friend ids go into a hash set so that each coupon
                // check is a set lookup.
                var supportedGiftList = (await _lobbyService.GetCouponsAsync())
	                .Where(c => IsGiftTypeSupported(c.giftTypeId));

                var friends = await _socialService.GetFriends();
                var friendIds = new HashSet<string>(friends.Select(x => x.Id));

                return supportedGiftList.Where(x => friendIds.Contains(x.senderSnId)).ToArray();
            }
            catch (Exception ex)
            {
                Log.Error("ReloadGiftsAsync FAIL", ex);
                throw;
            }
        }

        /// <summary>
        /// Only Chips, MysteryGift and Mini_Games coupons are shown; any other gift type is
        /// filtered out in ReloadGiftsAsync.
        /// </summary>
        private bool IsGiftTypeSupported(int giftTypeId)
        {
            return giftTypeId == (int)CouponType.Chips ||
                   giftTypeId == (int)CouponType.MysteryGift ||
                   giftTypeId == (int)CouponType.Mini_Games;
        }

        private void MarkAsReceivedGift(
            string id,
            bool recieved,
            SocialNetworkFriendWithGiftStatus[] friendsWithStatuses)
        {
            // A null status array or an id that is not among the friends leaves everything
            // unchanged; only the first matching entry is updated.
            if (friendsWithStatuses == null) return;

            var item = friendsWithStatuses.FirstOrDefault(i => i.Friend.Id == id);
            if (item == null) return;

            item.HasReceivedGift = recieved;
        }

        private async Task<SocialNetworkFriendWithGiftStatus[]> ReloadFriendsWithGiftStatusesAsync()
        {
            try
            {
                var friends = await _socialService.GetFriends().ConfigureAwait(false);
                var giftRecievers = await _lobbyService.GetTodayRecievers().ConfigureAwait(false);

                var highScores = new List<UserHighscoreItem>();

                // High scores are fetched sequentially, one request per chunk of at most
                // HIGH_SCORES_LIMIT friend ids.
                foreach (var chunk in friends.Chunk(HIGH_SCORES_LIMIT))
                {
                    highScores.AddRange(
                        await _lobbyService.GetHighScores(
                            chunk.Select(f => f.Id).ToArray()));
                }

                // Inner join on the social id: a friend with no high-score entry is dropped from
                // the result, and the level comes from the matching high-score item.
                var result = friends
                        .Join(highScores,
                              o => o.Id,
                              i => i.userSnId,
                              (friend, i) => new SocialNetworkFriendWithGiftStatus
                              {
                                  Friend = friend,
                                  HasReceivedGift = giftRecievers.Contains(friend.Id),
                                  Level = i.level
                              })
                        .ToArray();

                // When the player's own social info is known, the player is appended to the list,
                // already marked as gifted.
                if (_userSettings.SocialNetworkUserInfo != null)
                    result =
                        result.Concat(new[] { CreateCurrentPlayerAsSocialNetworkFriend() })
                              .ToArray();

                foreach (var id in giftRecievers)
                {
                    MarkAsReceivedGift(id, true, result);
                }
                // The shared set is replaced with the server's receivers for today, replacing any
                // receivers added locally by SendGiftAsync since the last reload.
                _giftRecievers = new HashSet<string>(giftRecievers);
                return result;
            }
            catch (AppException ex)
            {
                Log.Error("ReloadFriendsWithGiftStatusesAsync FAIL", ex);
                throw;
            }
        }

        private SocialNetworkFriendWithGiftStatus CreateCurrentPlayerAsSocialNetworkFriend()
        {
            // Builds a list entry for the signed-in player with the session's current level. The
            // avatar URI is resolved for the requested size through the social service each time
            // the delegate is called.
            return new SocialNetworkFriendWithGiftStatus
            {
                Friend = new SocialNetworkFriend(
                    size =>
                    _socialService.GetUserAvatarUri(
                        _userSettings.SocialNetworkUserInfo.Id,
                        size.Width, size.Height))
                {
                    Id = _userSettings.SocialNetworkUserInfo.Id,
                    Name =
                        _userSettings.SocialNetworkUserInfo.
                        GetFullName()
                },
                HasReceivedGift = true,
                Level = _gameSession.CurrentLevel
            };
        }
    }
}
