/*
 * Wraps the contest server calls: each method builds a request and returns the RequestManager's
 * task for the matching RPC address, deserialized into the reply type. No state is kept beyond the
 * RequestManager given at construction, and no method depends on another having run first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;

namespace Slots.Common.Lobby.Model.Contests.Response
{
    /// <summary>
    /// The contests' requests: settings, the list for the user's level, one contest's standings and
    /// the user's past wins.
    /// </summary>
    public class ContestService
    {
        private readonly RequestManager _requestManager;

        public ContestService(RequestManager requestManager)
        {
            _requestManager = requestManager;
        }

        public Task<ContestsSettingsResponse> GetContestSettings()
        {
            // Settings and winnings take no parameters, so they send a plain Base request.
            return _requestManager.MakeRequest<ContestsSettingsResponse>(RpcAddresses.GetContestSettings, new ApiRequest.Base());
        }

        public Task<List<ContestUserListDto>> GetContestsAsync(int level, long gameSubTypeId)
        {
            // Sends the player's level and game sub type; contest_instance_id is left at its
            // default.
            return _requestManager.MakeRequest<List<ContestUserListDto>>(RpcAddresses.GetContestsList, new ApiRequest.Contest { level = level, game_sub_type_id = gameSubTypeId });
        }

        public Task<ContestInfoResponseDto> GetContestsInfoAsync(long gameSubTypeId, int contestInstanceId, int level)
        {
            // The same Contest request as the list, now with the instance id selecting one
            // contest.
            return _requestManager.MakeRequest<ContestInfoResponseDto>(RpcAddresses.GetContestInfo, new ApiRequest.Contest
            {
                game_sub_type_id = gameSubTypeId,
                contest_instance_id = contestInstanceId,
                level = level
            });
        }

        public Task<List<WinningHistoryItemDto>> GetWiningsAsync()
        {
            return _requestManager.MakeRequest<List<WinningHistoryItemDto>>(RpcAddresses.GetContestWinnings, new ApiRequest.Base());
        }
    }
}
