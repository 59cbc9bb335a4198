/*
 * Runs the invite-friends flow. It opens a friend picker popup and fetches invitable friends
 * through the request facade, passing the ids already invited. It then shows either a notice that
 * every friend is already in the game or the picker. Selected friends, capped at the batch limit,
 * receive an app invite, are logged to analytics and the event stream, and are added to the cache
 * of invited ids. The controller also listens for authentication state changes, which empty that
 * cache. Social network errors and cancellations end the flow without any result or rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.Friends;
using Slots.Common;
using Slots.Common.Analytics;
using Analytics = Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Events;
using Slots.Common.Lobby;
using Slots.Common.Network;

namespace BrivaRix.Common.Stages.Lobby.Friends
{
    public class InviteFriendsController : IListener<AuthenticationStateChangedEvent>
    {
        readonly ScreenFactory _screenFactory;
        readonly ISocialService _socialService;
        readonly RequestFacade _requestFacade;

        //Used to prevent repeat showing of the same friends
        //This cache is cleared when the authentication state changes
        List<string> _cachedInvitedFriends = new List<string>();

        public InviteFriendsController(ScreenFactory screenFactory, ISocialService socialService,
                                       RequestFacade requestFacade)
        {
            _screenFactory = screenFactory;
            _socialService = socialService;
            _requestFacade = requestFacade;
        }

        /// <summary>
        /// Completes without a value in every case. The caller cannot tell whether anyone was
        /// invited.
        /// </summary>
        public async Task Invite(IViewContext viewContext)
        {
            try
            {
                // The picker is disposed on every exit from this block, including the early return
                // and the exceptions caught below.
                using (var popup = await _screenFactory.FriendsPickerPopup())
                {
                    // The popup is created before the query because its image size and the cached
                    // ids are arguments to the friend request.
                    SafeCallResult<SocialNetworkFriend[]> wrapper = await _requestFacade.SafeCall(async () =>
                        await _socialService.GetInvitableFriends(popup.ImageSize.Width, popup.ImageSize.Height,
                                                                 _cachedInvitedFriends),
                                                                 viewContext, default(CancellationToken), false, true);

                    // When the request fails, nothing is shown and the popup is simply disposed.
                    if (wrapper.Success)
                    {
                        SocialNetworkFriend[] friends = wrapper.Result;

                        // An empty list shows the all-friends-in-game popup instead of the picker.
                        if (!friends.Any())
                        {
                            GenericPopup noFriendsLeftPopup = await _screenFactory.AllFriendsAreInGamePopup();
                            await viewContext.ShowModal(noFriendsLeftPopup);
                            return;
                        }

                        Analytics.Analytics.Instance.FbInviteFriendsShown(friends.Length);
                        EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.InviteFriendsShown).info(friends.Length.ToString()));

                        popup.SetFriends(friends, "INVITE", "INVITE YOUR FRIENDS", _socialService.IsPreSelectedAllFriends);

                        FriendsPickerPopupResult result = await viewContext.ShowModal(popup);
                        // Any other dialog result invites no one and leaves the cache unchanged.
                        if (result.DialogResult == FriendsPickerResult.Selected)
                        {
                            // With 60 selected and a batch limit of 50, only the first 50 are
                            // invited and cached. The other 10 stay invitable next time.
                            string[] selectedIds = result.SelectedFriends
                                                         .Select(x => x.Id)
                                                         .Take(_socialService.AllPermissions.LimitForBatch)
                                                         .ToArray();

                            await _socialService.InviteToApp(string.Format("Invite your friends to {0}", "Wild Luck Casino"), false,
                                                             selectedIds);

                            Analytics.Analytics.Instance.FbInviteFriendsInvited(selectedIds.Length);
                            EventStream.PostEvent(new SocialNetworkEvent(SocialNetEvents.FriendsInvited).info(selectedIds.Length.ToString()));

                            // Union drops ids that are already cached, so inviting the same friend
                            // again does not grow the list.
                            _cachedInvitedFriends = _cachedInvitedFriends.Union(selectedIds).ToList();
                        }
                    }
                }
            }
            catch (SocialNetworkException)
            {
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Any authentication state change empties the cache, whatever the new state is.
        /// </summary>
        void IListener<AuthenticationStateChangedEvent>.Handle(AuthenticationStateChangedEvent message)
        {
            _cachedInvitedFriends.Clear();
        }
    }
}
