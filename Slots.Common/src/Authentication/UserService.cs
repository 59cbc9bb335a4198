using System.Threading.Tasks;
using Slots.Common.Authentication.Model;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;

namespace Slots.Common.Authentication
{
    /// <summary>
    /// The account's requests: restore it on this device and the push-notification setting.
    /// </summary>
    public class UserService
    {
        private readonly RequestManager _requestManager;

        public UserService(RequestManager requestManager)
        {
            _requestManager = requestManager;
        }

        /// <summary>
        /// Asks the server to mail a restore code to the address.
        /// </summary>
        public Task SendRequestForToken(string email)
        {
            return _requestManager.MakeRequest<object>(RpcAddresses.SendRestoreToken, new ApiRequest.Token { token = email });
        }

        public Task<RestoreAccountResponse> RestoreAccount(string token)
        {
            return _requestManager.MakeRequest<RestoreAccountResponse>(RpcAddresses.RestoreAccount, new ApiRequest.Token { token = token });
        }

        public Task SendNotificationEnabled(bool enabled, string deviceToken, string supplierToken)
        {
            return _requestManager.MakeRequest<object>(RpcAddresses.SetNotificationsEnabled, new ApiRequest.Notifications
            {
                enabled = enabled,
                device_token = deviceToken,
                supplier_token = supplierToken
            });
        }
    }
}
