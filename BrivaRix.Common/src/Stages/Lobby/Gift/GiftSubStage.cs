/*
 * Runs the gift popup as a lobby sub-stage. It creates the popup, checks whether the friends
 * permission is granted, loads server bonuses (and friend coupons when permitted) into the popup,
 * and opens the collect tab if any gifts loaded or the send tab if none did. It then shows the
 * popup modally until it is closed or the stage is cancelled. Popup button events drive permission
 * requests, invites, sends and collect or gift-back processing, and the gift manager's Invalidate
 * event triggers a reload while the popup is open. _permissionGranted and _giftsExist are shared
 * between these paths and decide what is loaded and which tab is shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.Gift;
using BrivaRix.Common.Stages.Lobby.Friends;
using BrivaRix.Common.Utils;
using Core;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Network;
using XLog;
using Evtero;

namespace BrivaRix.Common.Stages.Lobby.Gift
{
    /// <summary>
    /// Sub-stage whose result carries a boolean flag and an optional exception; social network
    /// failures end it through CompleteStageWithException.
    /// </summary>
    public class GiftSubStage : StageBase<StageParamsBase, GiftStageResult>
    {
        private readonly ScreenFactory _screenFactory;

        private readonly ISocialService _socialService;
        private readonly GameSession _gameSession;
        private readonly GiftManager _giftManager;

        private readonly SendGiftController _sendGiftController;
        private readonly InviteFriendsController _inviteFriendsController;
        private readonly RequestFacade _requestFacade;
        private readonly TrsController _totalRewardController;
        private readonly BonusService _bonusService;
        /// <summary>
        /// Holds only the Friends permission, and is used both to check and to request it, so the
        /// check and the request always cover the same set.
        /// </summary>
        private readonly List<string> _friendsPermissions;

        private GiftPopup _popup;
        /// <summary>
        /// Cancelled when a non-cash gift is collected, which ends the modal wait with
        /// OperationCanceledException; OnRun then completes the stage with a true result.
        /// </summary>
        private CancellationTokenSource _popupCloseToken;
        /// <summary>
        /// Replaced on every UpdateGifts call after the old one is cancelled, so a pending
        /// five-second removal wait from OnCollectClicked stops instead of removing an item from a
        /// list that has since been refilled.
        /// </summary>
        private CancellationTokenSource _reloadingCancellation = new CancellationTokenSource();

        /// <summary>
        /// Last known friends permission state; decides whether friend coupons are reloaded and
        /// loaded and which send-tab view is shown.
        /// </summary>
        private bool _permissionGranted;
        /// <summary>
        /// True when the last FillGifts call got a count above zero from the popup; picks the
        /// collect tab over the send tab.
        /// </summary>
        private bool _giftsExist;
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(GiftSubStage).Name);

        /// <summary>
        /// Null until OnRun has created the popup.
        /// </summary>
        public override IViewContext Screen => _popup;

        public GiftSubStage(ISocialService socialService, ScreenFactory screenFactory,
            GameSession gameSession, GiftManager giftManager, SendGiftController sendGiftController,
            InviteFriendsController inviteFriendsController, RequestFacade requestFacade,
            TrsController totalRewardController, BonusService bonusService)
        {
            _socialService = socialService;
            _screenFactory = screenFactory;
            _gameSession = gameSession;
            _giftManager = giftManager;
            _sendGiftController = sendGiftController;
            _inviteFriendsController = inviteFriendsController;
            _requestFacade = requestFacade;
            _totalRewardController = totalRewardController;
            _bonusService = bonusService;
            _friendsPermissions = new List<string>
            {
                _socialService.AllPermissions.Friends,
            };
        }

        /// <summary>
        /// Handler for the gift manager's Invalidate event; does a full reload, bonuses included,
        /// and refills the popup.
        /// </summary>
        private async void OnInvalidate()
        {
            await UpdateGifts(false);
        }

        /// <summary>
        /// Hands the load task to the popup, which returns how many items it shows; does nothing
        /// while no popup exists.
        /// </summary>
        private async Task FillGifts()
        {
            if (_popup != null)
            {
                _giftsExist = await _popup.UpdateGifts(LoadGifts(_permissionGranted)) > 0;
            }
        }

        /// <summary>
        /// With onlyFriendsGifts true the bonus reload is skipped, which is how the
        /// permission-change paths refresh only coupons; friend gifts are reloaded only when
        /// permission is granted.
        /// </summary>
        private async Task UpdateGifts(bool onlyFriendsGifts)
        {
            // Cancelling first stops any delayed item removal tied to the previous list before it
            // is replaced.
            _reloadingCancellation.Cancel();
            _reloadingCancellation = new CancellationTokenSource();

            if (_permissionGranted)
            {
                await _giftManager.ReloadGifts();
            }

            if (!onlyFriendsGifts)
            {
                await _giftManager.ReloadBonuses();
            }

            await FillGifts();
        }

        private async Task<bool> UpdatePermissionGranted()
        {
            // Stores the result as well as returning it, because later steps read
            // _permissionGranted rather than the return value.
            _permissionGranted = await _socialService.IsPermissionsGranted(_friendsPermissions);
            return _permissionGranted;
        }

        /// <summary>
        /// The global overlay stays up for the whole run, including the modal display and the final
        /// reload.
        /// </summary>
        protected override async void OnRun()
        {
            using (Static.OverlayManager.ShowGlobalOverlay())
            {
                try
                {
                    // Lets the finally block unsubscribe from Invalidate only if the subscription
                    // was actually made before a failure.
                    var isSubscribedToEvents = false;
                    try
                    {
                        _popupCloseToken = new CancellationTokenSource();

                        // The popup is disposed when this block exits, whether ShowModal returns
                        // or throws.
                        using (_popup = await _screenFactory.GiftPopup())
                        {
                            _popup.CollectClicked += OnCollectClicked;
                            _popup.InviteFriendsClicked += OnInviteFriendsClicked;
                            _popup.SendGiftClicked += OnSendGiftClicked;
                            _popup.CollectTabClicked += OnCollectTabClicked;
                            _popup.JoinFriendsClicked += OnJoinFriendsClicked;
                            _popup.SendTabClicked += OnSendTabClicked;

                            // Null when the total reward feature is off, empty at Bronze status,
                            // otherwise the level multiplier rounded to one decimal in invariant
                            // culture, e.g. 1.25 gives "1.3" and 2.0 gives "2".
                            var multiplierText = _totalRewardController.IsEnabled
                                ? _totalRewardController.CurrentStatus != TrsStatusType.Bronze
                                    ? Math.Round(_gameSession.UserLevel.coinsGiftTrsMultiplier, 1, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture)
                                    : string.Empty
                                : null;

                            // Must run before SetSendTabView and UpdateGifts, since both depend on
                            // the permission state it stores.
                            await UpdatePermissionGranted();

                            _popup.SetSendTabView(_permissionGranted);
                            _popup.SetTrsMultiplier(_totalRewardController.CurrentStatus, multiplierText);

                            _giftManager.Invalidate += OnInvalidate;
                            isSubscribedToEvents = true;

                            await UpdateGifts(false);

                            if (_giftsExist)
                            {
                                _popup.ToggleCollectTab();
                            }
                            else
                            {
                                _popup.ToggleSendTab();
                            }

                            // The linked token ends the modal either when a non-cash gift is
                            // collected or when the stage itself is cancelled.
                            await Parent.Screen.ShowModal(_popup,
                                CancellationTokenSource.CreateLinkedTokenSource(_popupCloseToken.Token, CancellationToken).Token, 0.85f);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Only a close requested by the popup yields a true result; a stage
                        // cancellation falls through to the reload and the false result below.
                        if (_popupCloseToken.IsCancellationRequested)
                        {
                            CompleteStage(new GiftStageResult(true, null));
                        }
                    }
                    finally
                    {
                        if (isSubscribedToEvents)
                        {
                            _giftManager.Invalidate -= OnInvalidate;
                        }
                    }

                    // Once the popup is gone, gifts and bonuses are reloaded without regard to the
                    // permission flag.
                    await _giftManager.ReloadGifts();
                    await _giftManager.ReloadBonuses();
                }
                catch (SocialNetworkException ex)
                {
                    // Any SocialNetworkException from opening, loading or showing the popup ends
                    // the stage with that exception.
                    CompleteStageWithException(ex);
                }
            }
            CompleteStage(new GiftStageResult(false, null));
        }
        /// <summary>
        /// Pre-check callback for the permission request: shows the upsell popup over the gift
        /// popup, records analytics and events, and returns the user's answer.
        /// </summary>
        protected virtual async Task<bool> JoinFriendsPopup()
        {
            var popup = await _screenFactory.GetSimplePopup<JoinYourFriendsPopup>();
            Analytics.Instance.FbFriendsUpsellShown("Gifts window");
            EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.PermissionsPopup).info("Gifts window"));

            // Uses CancellationToken.None, so stage cancellation does not interrupt the user's
            // answer.
            var answer = await _popup.ShowModal(popup, CancellationToken.None, 0.35f);
            if (answer)
            {
                Analytics.Instance.FbFriendsUpsellGranted();
                EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.PermissionsGranted));
            }

            return answer;
        }
        /// <summary>
        /// Asks for the friends permission through the helper, with JoinFriendsPopup as the
        /// pre-check, and sends invites only once the permission is held.
        /// </summary>
        private async void OnInviteFriendsClicked()
        {
            try
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    var prevPerms = _permissionGranted;
                    _permissionGranted = await SocialServiceHelper.RequestPermsWithPopupPreCheck
                            (_socialService, JoinFriendsPopup, _friendsPermissions);
                    if (_permissionGranted)
                    {
                        await _inviteFriendsController.Invite(_popup);
                    }

                    // Coupons are refreshed only when the permission state actually changed, so an
                    // unchanged grant causes no reload.
                    if (prevPerms != _permissionGranted)
                    {
                        await UpdateGifts(true);
                    }
                }
            }
            catch (SocialNetworkException ex)
            {
                CompleteStageWithException(ex);
            }
        }

        private void OnSendTabClicked()
        {
            _popup.ToggleSendTab();
        }

        private void OnCollectTabClicked()
        {
            _popup.ToggleCollectTab();
        }

        /// <summary>
        /// Requests the permission directly, without the upsell popup, then re-queries the real
        /// state rather than trusting the request.
        /// </summary>
        private async void OnJoinFriendsClicked()
        {
            try
            {
                await _socialService.RequestNewPermissions(_friendsPermissions);

                var prevPerms = _permissionGranted;
                await UpdatePermissionGranted();
                _popup.SetSendTabView(_permissionGranted);

                if (prevPerms != _permissionGranted)
                {
                    await UpdateGifts(true);
                }

                // After a successful grant and reload, the user is moved to the collect tab if
                // friend gifts appeared.
                if (_giftsExist)
                {
                    _popup.ToggleCollectTab();
                }
            }
            catch (SocialNetworkException ex)
            {
                CompleteStageWithException(ex);
            }
        }

        /// <summary>
        /// Send failures of type AppException are logged and leave the popup open.
        /// </summary>
        private async void OnSendGiftClicked(CouponType type)
        {
            try
            {
                await _sendGiftController.SendGiftWithDialog(type, _popup);
            }
            catch (AppException ex)
            {
                Log.Error($"Gift {type.ToString()} FAILED", ex);
            }
        }

        /// <summary>
        /// Runs the collect under an overlay and SafeCall, then schedules removal of fully handled
        /// cash gifts.
        /// </summary>
        private async void OnCollectClicked(GiftData giftData, GiftItem.GiftCollectState giftCollectState)
        {
            try
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    await _requestFacade.SafeCall(() => ProcessCollect(giftData, giftCollectState), _popup, CancellationToken);
                }

                // Removal happens only for cash gifts left with no state flags. For example, a
                // gift collected without sending one back still has CanGiftBack and stays listed.
                if (giftData.CouponType == CouponType.Cash && giftData.State == GiftState.None)
                {
                    // The wait is cancelled by the next reload or by stage cancellation; the
                    // resulting OperationCanceledException is swallowed below and the item is not
                    // removed.
                    await GameTimer.Wait(5000, CancellationTokenSource
                        .CreateLinkedTokenSource(_reloadingCancellation.Token, CancellationToken).Token);
                    _popup.RemoveItem(giftData);
                }
            }
            catch (AppException ex)
            {
                Log.Error($"Gift operation {giftCollectState} failed", ex);
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Handles a click that can collect, send a gift back, or both, as set by the flags in
        /// giftCollectState.
        /// </summary>
        private async Task<Unit> ProcessCollect(GiftData giftData, GiftItem.GiftCollectState giftCollectState)
        {
            if (giftCollectState.HasFlag(GiftItem.GiftCollectState.Collect))
            {
                // Flags are cleared before the server call, so the item reflects the click at
                // once.
                giftData.State &= ~GiftState.CanCollect;
                if (giftCollectState.HasFlag(GiftItem.GiftCollectState.GiftBack))
                {
                    giftData.State &= ~GiftState.CanGiftBack;
                }

                SafeCallResult<GiftCollectionResult> collectionResult;

                // Coupon gifts are collected by their raw coupon; bonus-service gifts are
                // collected as compensation by BonusID.
                if (!giftData.BonusServiceManaged)
                {
                    collectionResult = await _requestFacade.SafeCall(() =>
                        _giftManager.CollectGiftAsync(giftData.RawCoupon), _popup, CancellationToken.None);
                }
                else
                {
                    collectionResult = await _requestFacade.SafeCall(() =>
                        _giftManager.CollectCompensationAsync(giftData.BonusID));
                }

                // A transport failure or a non-success result shows an error and returns early, so
                // no coins are added and no gift is sent back.
                if (!collectionResult.Success || collectionResult.Result.ResultType != GiftCollectionResultType.Success)
                {
                    _popup.DisplayError("The gift could not be", "collected at the moment.");
                    return Unit.Nothing;
                }

                // Bonus-service cash adds its own BonusValue; friend cash adds the user level's
                // fixed gift amount.
                if (giftData.CouponType == CouponType.Cash)
                {
                    _gameSession.AddToCoins(giftData.BonusServiceManaged
                        ? giftData.BonusValue
                        : _gameSession.UserLevel.coinsGiftTotalAmount);
                }

                _popup.Repaint();
            }

            // Also runs when Collect is not set, so a send-back-only click skips the collection
            // steps above.
            if (giftCollectState.HasFlag(GiftItem.GiftCollectState.GiftBack))
            {
                try
                {
                    // A failed send-back is ignored so the collect result still stands; the
                    // CanGiftBack flag and sent-to record change only on success.
                    await _giftManager.SendGiftAsync(giftData.CouponType, giftData.RawCoupon.senderSnId);
                    giftData.State &= ~GiftState.CanGiftBack;
                    _popup.RegisterSentCouponTo(giftData.SenderId);
                }
                catch (AppException) { }
            }

            if (giftCollectState.HasFlag(GiftItem.GiftCollectState.Collect))
            {
                if (giftData.CouponType == CouponType.Cash)
                {
                    _popup.PlayCoinsAnimation(giftData);
                }
                else
                {
                    // Collecting a non-cash gift closes the popup through the close token, ending
                    // the stage with a true result.
                    _popupCloseToken.Cancel();
                }
            }

            _popup.UpdateTipCounter();

            return Unit.Nothing;
        }

        /// <summary>
        /// Loads bonuses first, then coupons only when friend gifts are wanted. A null from either
        /// loader, after failure or cancellation, is skipped, so the returned list can be empty but
        /// is never null.
        /// </summary>
        private async Task<List<GiftData>> LoadGifts(bool loadFriendGifts)
        {
            var bonusList = await LoadBonusAsync();
            var couponList = loadFriendGifts ? await LoadCouponsAsync() : null;
            var giftList = new List<GiftData>();

            if (bonusList != null)
            {
                giftList.AddRange(bonusList);
            }

            if (couponList != null)
            {
                giftList.AddRange(couponList);
            }

            return giftList;
        }

        private async Task<List<GiftData>> LoadBonusAsync()
        {
            try
            {
                var bonusList = await _giftManager.GetCompensationAsync();
                // Throwing here after the await turns a stage cancellation during the request into
                // a null result through the catch below.
                CancellationToken.ThrowIfCancellationRequested();
                // Each compensation becomes a collectable cash gift flagged as bonus-service
                // managed; its avatar is requested with an empty user id.
                return bonusList.Select(b => new GiftData((size) => _socialService.GetUserAvatarUri("", size.Width, size.Height), _gameSession)
                {
                    RawCoupon = new Coupon(),
                    Name = "Lantavex Casino",
                    CouponType = CouponType.Cash,
                    State = GiftState.CanCollect,
                    BonusServiceManaged = true,
                    BonusValue = b.bonusValue,
                    BonusID = b.bonusId
                }).ToList();
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (SocialNetworkException ex)
            {
                // Ends the stage with the exception but still returns null, so LoadGifts can
                // finish with coupons alone.
                CompleteStageWithException(ex);
                return null;
            }
            catch (AppException ex)
            {
                Log.Error("Loading bonus failed", ex);
                return null;
            }
        }

        private async Task<List<GiftData>> LoadCouponsAsync()
        {
            try
            {
                var couponList = await _giftManager.GetGiftsAsync();
                CancellationToken.ThrowIfCancellationRequested();
                // Each coupon keeps its raw data for collecting and gifting back. Its type comes
                // from casting giftTypeId, and it gains CanGiftBack only when isGiftBackAllowed
                // equals 1.
                return couponList.Select(c => new GiftData((size) => _socialService.GetUserAvatarUri(c.senderSnId, size.Width, size.Height), _gameSession)
                {
                    RawCoupon = c,
                    Name = c.senderFirstName.GetFriendFullName(c.senderLastName),
                    CouponType = (CouponType)c.giftTypeId,
                    State = c.isGiftBackAllowed == 1 ? GiftState.CanCollect | GiftState.CanGiftBack : GiftState.CanCollect,
                    SenderId = c.senderSnId
                }).ToList();
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (SocialNetworkException ex)
            {
                CompleteStageWithException(ex);
                return null;
            }
            catch (AppException ex)
            {
                Log.Error("Loading gifts failed", ex);
                return null;
            }
        }

        /// <summary>
        /// Completes with a false flag and the given exception; used by every
        /// SocialNetworkException handler in this stage.
        /// </summary>
        protected void CompleteStageWithException(Exception ex)
        {
            CompleteStage(new GiftStageResult(false, ex));
        }
    }
}
