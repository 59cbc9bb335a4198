/*
 * Sends a gift of the given coupon type to friends chosen in a picker popup, with the whole flow
 * under a global overlay. It first checks the friends permission and requests it with an upsell
 * popup when it is missing; a refusal ends the flow silently. It then reloads friends and keeps
 * those who have not yet received a gift, capped at LIMIT_FRIENDS_COUNT. If none remain, it shows
 * an "all sent" popup instead of the picker. Cancellation is swallowed; other exceptions propagate
 * to the caller's task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.Gifts;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.Friends;
using BrivaRix.Common.Utils;
using Evtero;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Utils;

namespace BrivaRix.Common.Stages.Lobby.Gift
{
    public class SendGiftController
    {
        private readonly GiftManager _giftManager;
        private readonly ScreenFactory _screenFactory;
        private readonly ISocialService _socialService;

        /// <summary>
        /// The most friends offered in the picker. Take keeps them in the order the manager
        /// returns, so 250 eligible friends become the first 200.
        /// </summary>
        private const int LIMIT_FRIENDS_COUNT = 200;

        public SendGiftController(GiftManager giftManager, ISocialService socialService, ScreenFactory screenFactory)
        {
            _giftManager = giftManager;
            _screenFactory = screenFactory;
            _socialService = socialService;
        }

        /// <summary>
        /// Shows the same upsell as the friends stage, labelled "Gift pick window", over the
        /// caller's view context. It reports the grant only when the modal returns true.
        /// </summary>
        private async Task<bool> JoinFriendsPopup(IViewContext viewContext)
        {
            JoinYourFriendsPopup popup = await _screenFactory.GetSimplePopup<JoinYourFriendsPopup>();
            Analytics.Instance.FbFriendsUpsellShown("Gift pick window");
            EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.FacebookFriendsUpsellPopupShown).info("Gift pick window"));
            bool value = await viewContext.ShowModal(popup);
            if (value)
            {
                Analytics.Instance.FbFriendsUpsellGranted();
                EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.FacebookFriendsUpsellPopupJoin));
            }
            return value;
        }

        public async Task SendGiftWithDialog(CouponType couponType, IViewContext viewContext)
        {
            try
            {
                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    var friendsPerms = new[] { _socialService.AllPermissions.Friends }.ToList();
                    // The current permissions are checked first, so the request and its popup
                    // happen only when the permission is missing.
                    bool perms = await _socialService.IsPermissionsGranted(friendsPerms);
                    if (!perms)
                    {
                        bool allowed = await Utils.SocialServiceHelper.RequestPermsWithPopup(_socialService,
                            async () => await JoinFriendsPopup(viewContext),
                            friendsPerms);
                        if (!allowed)
                        {
                            return;
                        }
                    }
                    await _giftManager.ReloadFriendsForGift();
                    var friendsWithGiftStatus = await _giftManager.GetFriendsWithGiftStatusesAsync();
                    // This query is deferred. It is enumerated by Any and again by ToArray, both
                    // over the same array, so no new request is made.
                    var friendsAvailableForGiftSending = friendsWithGiftStatus
                        .Where(x => !x.HasReceivedGift)
                        .Select(x => x.Friend);
                    friendsAvailableForGiftSending = friendsAvailableForGiftSending.Take(LIMIT_FRIENDS_COUNT);
                    if (!friendsAvailableForGiftSending.Any())
                    {
                        GenericPopup popup = await _screenFactory.GiftsAreSentToAllFriendsPopup();
                        await viewContext.ShowModal(popup);
                        return;
                    }
                    using (FriendsPickerPopup popup = await _screenFactory.FriendsPickerPopup())
                    {
                        // Whether all friends start out selected comes from the social service's
                        // IsPreSelectedAllFriends flag.
                        popup.SetFriends(friendsAvailableForGiftSending.ToArray(), "Send", "SEND GIFTS TO FRIENDS", _socialService.IsPreSelectedAllFriends);
                        FriendsPickerPopupResult result = await viewContext.ShowModal(popup);
                        // Only a Selected result with at least one checked friend sends anything.
                        // Any other result, or an empty selection, ends the flow without sending.
                        if (result.DialogResult == FriendsPickerResult.Selected)
                        {
                            string[] checkedFriends = result.SelectedFriends
                                .Select(f => f.Id)
                                .ToArray();
                            if (checkedFriends.Any())
                            {
                                // All selected ids go out in a single SendGiftAsync call.
                                await _giftManager.SendGiftAsync(couponType, checkedFriends);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
