using System.Threading.Tasks;
using ApiCommunication.Network;
using Slots.Common.Events.Jackpot;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;

namespace Slots.Common.API.Model.Jackpot
{
    /// <summary>
    /// The jackpot pools and the jackpot mini game. Server errors reach the caller as
    /// ApiResponseException with the server's code (the jackpot's own codes are read there).
    /// </summary>
    public class JackpotApi : IJackpotMinigameApi
    {
        // A play reply with one of these codes is handed back, not thrown.
        private const long MiniGameNotFound = 36004;
        private const long MiniGameVersionConflict = 36006;

        private readonly RequestManager _requestManager;

        public JackpotApi(RequestManager requestManager)
        {
            _requestManager = requestManager;
        }

        public async Task<JackpotsDto> GetJackpots()
        {
            return (await _requestManager.MakeRequestSafe<JackpotsDto>(RpcAddresses.GetJackpots, new ApiRequest.Base())).Data;
        }

        public async Task<JackpotCreateMinigameResponse> CreateMinigame(string jackpotToken)
        {
            return (await _requestManager.MakeRequestSafe<JackpotCreateMinigameResponse>(RpcAddresses.CreateJackpotMinigame, new ApiRequest.Token { token = jackpotToken })).Data;
        }

        public Task<UniformResponse<JackpotPlayMinigameResponse>> PlayMinigame(string miniGameId, int version)
        {
            return _requestManager.MakeRequestSafe<JackpotPlayMinigameResponse>(RpcAddresses.PlayJackpotMinigame,
                new ApiRequest.Minigame { mini_game_id = miniGameId, version = version }, MiniGameNotFound, MiniGameVersionConflict);
        }
    }
}
