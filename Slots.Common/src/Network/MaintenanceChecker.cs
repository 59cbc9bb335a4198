using System.Threading.Tasks;
using Core;
using Slots.Common.Exceptions;
using Slots.Common.Network.ApiRequests;

namespace Slots.Common.Network
{
    /// <summary>
    /// Asks the game server whether it is still in maintenance.
    /// </summary>
    public class MaintenanceChecker
    {
        private readonly RequestManager _requestManager;

        public MaintenanceChecker(RequestManager requestManager)
        {
            _requestManager = requestManager;
        }

        /// <summary>
        /// True while the server answers with the maintenance code or not at all.
        /// </summary>
        public async Task<bool> CheckMaintenanceModeAsync()
        {
            try
            {
                await _requestManager.MakeRequest<object>(RpcAddresses.CheckMaintenance, new ApiRequest.Base(), false);
                return false;
            }
            catch (MaintenanceModeException)
            {
                return true;
            }
            catch (NoResponseException)
            {
                return true;
            }
            catch (SessionLostException)
            {
                // The server answered without the maintenance code; the caller's retry restores the session.
                return false;
            }
        }
    }
}
