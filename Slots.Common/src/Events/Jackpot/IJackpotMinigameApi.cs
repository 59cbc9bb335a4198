/*
 * Async calls to create a minigame from a jackpot token and to play one by id and version.
 */
using System.Threading.Tasks;
using ApiCommunication.Network;
using Slots.Common.API.Model.Jackpot;

namespace Slots.Common.Events.Jackpot
{
    public interface IJackpotMinigameApi
    {
        Task<JackpotCreateMinigameResponse> CreateMinigame(string jackpotToken);

        Task<UniformResponse<JackpotPlayMinigameResponse>> PlayMinigame(string miniGameId, int version);
    }
}
