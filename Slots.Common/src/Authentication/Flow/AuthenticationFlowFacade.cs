/*
 * Everything here runs through the shared GameSession and UserSettings. PreLoginFlowAsync either
 * stops to let the player choose credentials or goes straight to an anonymous LoginWithAsync.
 * LoginWithAsync may first sign in through the social service, then sends one login request built
 * by CreateLoginRequest. It turns the reply into a client-out-of-date, merge-offer or success
 * result. On any reply that is not out of date, it stores the session, sets the authentication
 * state, raises events and gives EventStream the user id before returning.
 */
using System.Threading.Tasks;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Authentication.Model;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;

namespace Slots.Common.Authentication.Flow
{
    /// <summary>
    /// Logs the player in (and out) and keeps the session it gets in the GameSession. A player
    /// who logged in before goes in with the stored id; a new one is asked how to log in.
    /// </summary>
    public class AuthenticationFlowFacade
    {
        /// <summary>
        /// This is the errorCode that forces an update; an errorCode of 1 (optional update) goes on
        /// as a normal login.
        /// </summary>
        private const int UpdateRequiredCode = 2;

        private readonly RequestManager _requestManager;
        private readonly GameSession _gameSession;
        private readonly UserSettings _userSettings;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IIdService _idService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISocialService _socialService;

        public AuthenticationFlowFacade(RequestManager requestManager, GameSession gameSession, UserSettings userSettings,
            IDeviceInfo deviceInfo, IIdService idService, IEventAggregator eventAggregator, ISocialService socialService = null)
        {
            _requestManager = requestManager;
            _gameSession = gameSession;
            _userSettings = userSettings;
            _deviceInfo = deviceInfo;
            _idService = idService;
            _eventAggregator = eventAggregator;
            // Without the app's social service, the device's stand-in signs in.
            _socialService = socialService ?? new DeviceSocialNetworkService(userSettings, deviceInfo);
        }

        public Task<LoginFlowResult> PreLoginFlowAsync()
        {
            // A missing or whitespace-only guid means there is no stored id, so the player chooses
            // credentials and is offered the Facebook reward coins.
            if (string.IsNullOrWhiteSpace(_userSettings.AuthenticationGuid))
            {
                // A player who signed in with the social network before has no anonymous id.
                return Task.FromResult<LoginFlowResult>(new ChooseCredentialsResult
                {
                    Coins = _gameSession.FacebookRewardCoins,
                    IsReturningUser = _userSettings.SocialNetworkUserInfo != null
                });
            }
            // With a stored guid the login is anonymous, and the guid reaches the server through
            // CreateLoginRequest.
            return LoginWithAsync(CredentialType.Anonymous);
        }

        public async Task<LoginFlowResult> LoginWithAsync(CredentialType credentialType)
        {
            SocialNetworkUserInfo snUserInfo = null;
            // Only Facebook goes through the social service; any other type leaves snUserInfo
            // null, so sn_user_id is sent as null and the state ends as LoggedIn.
            if (credentialType == CredentialType.Facebook)
            {
                try
                {
                    snUserInfo = await _socialService.Login();
                }
                catch (SocialNetworkException e)
                {
                    // Nobody signed in: the player is asked how to log in again.
                    throw new AuthenticationFlowException(e.Message);
                }
                // The profile is saved before the server request, so it stays in settings even if
                // that request then fails.
                _userSettings.SocialNetworkUserInfo = snUserInfo;
            }

            var request = CreateLoginRequest();
            request.sn_user_id = snUserInfo != null ? snUserInfo.Id : null;
            var response = await _requestManager.MakeRequest<LoginResponse>(RpcAddresses.Login, request);
            // Returning here happens before the session is stored, so GameSession, the state and
            // the events are left as they were.
            if (response.errorCode == UpdateRequiredCode)
            {
                return new ClientOutOfDateResult { UpdateIsRequired = true, Response = response };
            }

            _gameSession.SessionInfo = response.sessionInfo;
            // A social login is the Authenticated state its readers (gifts, friends, leaderboard) wait for.
            SetState(snUserInfo != null ? AuthenticationState.Authenticated : AuthenticationState.LoggedIn);
            // This reads userDbId from the reply's session, so every reply that gets this far must
            // carry sessionInfo.
            EventStream.SetUserId(response.sessionInfo.userDbId);
            _eventAggregator.SendMessageAsync(new AuthenticationSessionChangedEvent(response.sessionInfo));
            // By this point the state and session events have already gone out, even though the
            // result is a merge offer.
            if (response.mergeResultInfo != null)
            {
                // The device's own account can join this one (MergeAsync).
                return new MergeFlowResult { Response = response, IsMergeAvailable = true, MergeResultInfo = response.mergeResultInfo, SnUserInfo = snUserInfo };
            }
            // The result reports LoggedIn whichever state SetState was given above.
            return new SuccessfullLoginResult(AuthenticationState.LoggedIn) { Response = response, IsNewUser = response.isNewUser };
        }

        public async Task LogoutAsync()
        {
            await _requestManager.MakeRequest<object>(RpcAddresses.Logout, new ApiRequest.Base());
            // The session is cleared only after the logout request completes; if that request
            // throws, the session and state remain.
            _gameSession.SessionInfo = null;
            SetState(AuthenticationState.NotAuthenticated);
        }

        public Task MergeAsync()
        {
            // The merge sends a freshly built login request with the current guid and tracking,
            // not anything from the earlier reply.
            return _requestManager.MakeRequest<object>(RpcAddresses.Merge, CreateLoginRequest());
        }

        /// <summary>
        /// Sends the stored social profile's properties (game friends count) to the server again.
        /// </summary>
        public Task UpdateAuthPropertiesAsync()
        {
            var info = _userSettings.SocialNetworkUserInfo;
            // With no stored profile, this sends a null id and zero friends.
            return _requestManager.MakeRequest<object>(RpcAddresses.UpdateAuthProperties, new ApiRequest.AuthProperties
            {
                sn_user_id = info != null ? info.Id : null,
                game_friends_count = info != null ? info.GameFriendsCount : 0
            });
        }

        public Task<SocialNetworkUserInfo> GetSocialNetworkUserInfo()
        {
            return Task.FromResult(_userSettings.SocialNetworkUserInfo);
        }

        private ApiRequest.Login CreateLoginRequest()
        {
            // The id service fills the tracking part in place before it is attached to the
            // request.
            var tracking = new InstallationTrackingParametersRequestPart { guid = _userSettings.AuthenticationGuid };
            _idService.InitializeAuthRequest(tracking);
            return new ApiRequest.Login
            {
                guid = _userSettings.AuthenticationGuid,
                client_type_id = (int)_gameSession.ClientType,
                client_version = _deviceInfo.ApplicationVersion,
                tracking = tracking
            };
        }

        private void SetState(AuthenticationState state)
        {
            // The state is set before the event is sent, so listeners that read GameSession see
            // the new value.
            _gameSession.AuthenticationState = state;
            _eventAggregator.SendMessageAsync(new AuthenticationStateChangedEvent(state));
        }
    }
}
