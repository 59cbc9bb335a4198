/*
 * Runs the lobby stage that shows a popup with a friends tab and a leaderboard tab, modally over
 * the parent screen. OnRun works under a global overlay: it asks for the friends permission, which
 * may show a join popup first, then creates the popup and wires its events to the handlers. It
 * then starts loading the leaderboard, and either loads friends or switches to the leaderboard
 * tab, depending on the permission result. The handlers share _popup and _permissionGranted, and
 * the gift handlers update an entry's state and redraw the list. The stage completes when the
 * modal returns or is cancelled, or with the exception when a SocialNetworkException reaches OnRun
 * or a click handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core;
using XLog;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Managers.Leaderboard;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.Friends;
using BrivaRix.Common.Utils;
using Evtero;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.Gifts;

namespace BrivaRix.Common.Stages.Lobby.Friends
{
    public class FriendsSubStage : StageBase<StageParamsBase, StageResultWithException>
    {
        private static Logger Log = LogManager.Default.GetLogger(typeof(FriendsSubStage).Name);
        private readonly LeaderboardManager _leaderboardManager;
        private readonly ScreenFactory _screenFactory;
        private readonly ISocialService _socialService;
        private readonly GiftManager _giftManager;
        private readonly RequestFacade _requestFacade;
        private readonly InviteFriendsController _inviteFriendsController;
        /// <summary>
        /// A one-element list holding the social service's friends permission, built once and
        /// passed to every permission request.
        /// </summary>
        private readonly List<string> _friendsPermissions;
        /// <summary>
        /// The result of the most recent permission request. It stays false when _socialService is
        /// null, because TryGetAllowPermission then skips the request. The tab and invite handlers
        /// read it to avoid asking again.
        /// </summary>
        private bool _permissionGranted;
        /// <summary>
        /// Assigned in OnRun once the popup is created, so it is null before that. LoadLeaderboard
        /// and LoadFriends check it for null before filling, but the click handlers use it
        /// directly.
        /// </summary>
        private FriendsPopup _popup;

        public FriendsSubStage(
            LeaderboardManager leaderboardManager,
            ScreenFactory screenFactory,
            ISocialService socialService,
            GiftManager giftManager,
            RequestFacade requestFacade,
            InviteFriendsController inviteFriendsController)
        {
            _leaderboardManager = leaderboardManager;
            _screenFactory = screenFactory;
            _socialService = socialService;
            _giftManager = giftManager;
            _requestFacade = requestFacade;
            _inviteFriendsController = inviteFriendsController;
            _friendsPermissions = new[]
            {
                _socialService.AllPermissions.Friends
            }.ToList();
        }

        /// <summary>
        /// Exposes the popup as the stage's screen, which is null until OnRun has created it.
        /// </summary>
        public override IViewContext Screen
        {
            get
            {
                return _popup;
            }
        }

        /// <summary>
        /// Shows the friends upsell popup and reports its display. It reports the grant only when
        /// the modal returns true. On the first call from OnRun no popup exists yet, so the upsell
        /// is shown over Parent.Screen. After that it is shown over the friends popup.
        /// </summary>
        protected virtual async Task<bool> JoinFriendsPopup()
        {
            JoinYourFriendsPopup simplePopup = await _screenFactory.GetSimplePopup<JoinYourFriendsPopup>();

            Analytics.Instance.FbFriendsUpsellShown("Friends window");
            EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.FacebookFriendsUpsellPopupShown).info("Friends window"));

            IViewContext currentScreen = _popup ?? Parent.Screen;

            bool value = await currentScreen.ShowModal(simplePopup);

            if (value)
            {
                Analytics.Instance.FbFriendsUpsellGranted();
                EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.FacebookFriendsUpsellPopupJoin));
            }

            return value;
        }


        /// <summary>
        /// Passes JoinFriendsPopup to the helper as the popup callback and caches the returned
        /// result. When _socialService is null, it returns the previously cached value unchanged.
        /// </summary>
        protected async Task<bool> TryGetAllowPermission()
        {
            if (_socialService != null)
            {
                _permissionGranted = await SocialServiceHelper.RequestPermsWithPopupPreCheck(_socialService, JoinFriendsPopup, _friendsPermissions);
            }
            return _permissionGranted;
        }

        /// <summary>
        /// The order matters here. The permission is requested before the popup is created, so a
        /// join popup appears over the parent screen. Both loaders are async void and are not
        /// awaited, so they fill the popup while the modal is already showing. Cancellation is
        /// swallowed and leads to a normal, empty result.
        /// </summary>
        protected override async void OnRun()
        {
            try
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    await TryGetAllowPermission();

                    // WithCancellation lets the stage token abandon the wait for the popup to be
                    // created. The using block disposes the popup after the modal closes.
                    using (_popup = await _screenFactory.FriendsPopup().WithCancellation(CancellationToken))
                    {
                        _popup.SendFreeCoins += OnSendFreeCoins;
                        _popup.SendFreeSpins += OnSendFreeSpins;
                        _popup.InviteFriendsClicked += OnInviteFriendsClicked;
                        _popup.FriendsTabClicked += OnFriendsTabClicked;
                        _popup.LeaderboardTabClicked += OnLeaderboardTabClicked;

                        LoadLeaderboard();

                        if (_permissionGranted)
                        {
                            LoadFriends();
                        }
                        else
                        {
                            // Without the permission, the popup opens on the leaderboard tab,
                            // because there is no friends list to show.
                            _popup.ToggleLeaderboardTab();
                        }
                        // Waits until the popup is closed or the token is cancelled. The popup and
                        // then the overlay are disposed when their using blocks exit.
                        await Parent.Screen.ShowModal(_popup, CancellationToken);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (SocialNetworkException ex)
            {
                // The stage is completed with the exception only on this path.
                CompleteStageWithException(ex);
                return;
            }
            // Reached after a normal close or a swallowed cancellation.
            CompleteStage(new StageResultWithException());
        }

        /// <summary>
        /// prevPerms records whether the permission was held before this click. Friends are loaded
        /// only when this click newly grants it, since an earlier grant means they were already
        /// loaded. The invite flow runs with the friends popup as its view context.
        /// </summary>
        private async void OnInviteFriendsClicked()
        {
            try
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    bool prevPerms = _permissionGranted;
                    bool allowed = await TryGetAllowPermission();
                    if (allowed)
                    {
                        await _inviteFriendsController.Invite(_popup);
                        if (!prevPerms)
                        {
                            LoadFriends();
                        }
                    }
                }
            }
            catch (SocialNetworkException ex)
            {
                CompleteStageWithException(ex);
            }
        }

        /// <summary>
        /// If the permission is already held, this only switches the tab. Otherwise it asks first
        /// and, on a grant, loads friends before switching. On a refusal, the current tab stays.
        /// </summary>
        private async void OnFriendsTabClicked()
        {
            try
            {
                if (_permissionGranted)
                {
                    _popup.ToggleFriendsTab();
                    return;
                }
                bool allowed = await TryGetAllowPermission();
                if (allowed)
                {
                    LoadFriends();
                    _popup.ToggleFriendsTab();
                }
            }
            catch (SocialNetworkException ex)
            {
                CompleteStageWithException(ex);
            }
        }

        private void OnLeaderboardTabClicked()
        {
            _popup.ToggleLeaderboardTab();
        }

        /// <summary>
        /// After the send succeeds, the entry shows SentSpins for 3000 ms, outside the overlay, and
        /// then changes to SentGiftEarlier. Cancellation during the wait skips that last change. An
        /// AppException is logged and leaves the entry's state as it was.
        /// </summary>
        private async void OnSendFreeSpins(ScoreboardEntryData entry)
        {
            try
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    await _requestFacade.CallAndRepeatWhileFails(() => _giftManager.SendGiftAsync(CouponType.FreeSpin, entry.Id), _popup, CancellationToken);

                    entry.GiftStatus = ScoreboardEntryData.GiftState.SentSpins;
                    _popup.InvalidateFriends();
                }
                await GameTimer.Wait(3000);
                CancellationToken.ThrowIfCancellationRequested();

                entry.GiftStatus = ScoreboardEntryData.GiftState.SentGiftEarlier;
                _popup.InvalidateFriends();
            }
            catch (OperationCanceledException)
            {
            }
            catch (AppException ex)
            {
                Log.Error("PopupOnSendFreeSpins FAILED", ex);
            }
        }

        /// <summary>
        /// This is the coin version of OnSendFreeSpins: the entry shows SentCoins for 3000 ms, then
        /// SentGiftEarlier, with the same handling of cancellation and AppException.
        /// </summary>
        private async void OnSendFreeCoins(ScoreboardEntryData entry)
        {
            try
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    await _requestFacade.CallAndRepeatWhileFails(() => _giftManager.SendGiftAsync(CouponType.Coin, entry.Id), _popup, CancellationToken);

                    entry.GiftStatus = ScoreboardEntryData.GiftState.SentCoins;
                    _popup.InvalidateFriends();
                }
                await GameTimer.Wait(3000);
                CancellationToken.ThrowIfCancellationRequested();

                entry.GiftStatus = ScoreboardEntryData.GiftState.SentGiftEarlier;
                _popup.InvalidateFriends();
            }
            catch (OperationCanceledException)
            {
            }
            catch (AppException ex)
            {
                Log.Error("PopupOnSendFreeCoins FAILED", ex);
            }
        }

        /// <summary>
        /// Creates a loading overlay, hands it to the popup's waiting circle with false, and
        /// disposes it at the end. On cancellation or an AppException, scores stays null, and that
        /// null is still passed to FillLeaderboardAsync.
        /// </summary>
        private async void LoadLeaderboard()
        {
            LoadingOverlay overlay = Static.OverlayManager.CreateNew();
            _popup.SetWaitingCircle(false, overlay);
            ScoreboardEntryData[] scores = null;
            try
            {
                CancellationToken.ThrowIfCancellationRequested();
                scores = await _leaderboardManager.GetLeaderboardAsync();
                CancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
            }
            catch (AppException ex)
            {
                Log.Error("Loading leaderboard failed", ex);
            }
            if (_popup != null)
            {
                _popup.FillLeaderboardAsync(scores);
            }
            overlay.Dispose();
        }

        /// <summary>
        /// Works the same way as LoadLeaderboard but with true for the waiting circle. It reloads
        /// the friends' gift data before reading it, and null reaches FillFriendsAsync on
        /// cancellation or an AppException.
        /// </summary>
        private async void LoadFriends()
        {
            LoadingOverlay overlay = Static.OverlayManager.CreateNew();
            _popup.SetWaitingCircle(true, overlay);
            ScoreboardEntryData[] scores = null;
            try
            {
                CancellationToken.ThrowIfCancellationRequested();
                await _giftManager.ReloadFriendsForGift();
                SocialNetworkFriendWithGiftStatus[] friends = await _giftManager.GetFriendsWithGiftStatusesAsync();
                CancellationToken.ThrowIfCancellationRequested();
                // Friends are ranked by level, highest first, and Place is the 1-based rank. For
                // example, levels 12, 30 and 7 give places 1, 2 and 3 to levels 30, 12 and 7.
                // OrderByDescending is stable, so friends with equal levels keep their source
                // order. The avatar URI is built on demand for each requested size.
                scores = friends
                    .OrderByDescending(t => t.Level)
                    .Select((t, i) => new ScoreboardEntryData(size => _socialService.GetUserAvatarUri(t.Friend.Id, size.Width, size.Height))
                        {
                            Name = t.Friend.GetFistName(),
                            Level = t.Level,
                            Place = i + 1,
                            Id = t.Friend.Id,
                            GiftStatus = t.HasReceivedGift ? ScoreboardEntryData.GiftState.SentGiftEarlier : ScoreboardEntryData.GiftState.None
                        }
                    ).ToArray();

                CancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
            }
            catch (AppException ex)
            {
                Log.Error("Loading friends failed", ex);
            }
            if (_popup != null)
            {
                _popup.FillFriendsAsync(scores);
            }
            overlay.Dispose();
        }

        /// <summary>
        /// Completes the stage with a result that carries the exception, which the social-network
        /// catch blocks use.
        /// </summary>
        protected void CompleteStageWithException(Exception ex)
        {
            CompleteStage(new StageResultWithException { Exception = ex });
        }
    }
}
