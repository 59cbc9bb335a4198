/*
 * Wraps the bonus RPCs. Each method sends one request through the request manager to its own
 * address and returns the reply. The list and collect calls then post an event through the
 * aggregator. The mystery gift level is stored in the game session instead. Every other call
 * returns the request manager's task unchanged, so its failures reach the caller.
 */
using System.Threading.Tasks;
using Slots.Common.Events;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Bonus.Info;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;

namespace Slots.Common.Lobby
{
    /// <summary>
    /// The user's bonuses: list and collect them, the mystery gift and the super (mega) bonus wheel.
    /// </summary>
    public class BonusService : IBonusService
    {
        private readonly RequestManager _requestManager;
        private readonly GameSession _gameSession;
        private readonly IEventAggregator _eventAggregator;

        public BonusService(RequestManager requestManager, GameSession gameSession, IEventAggregator eventAggregator)
        {
            _requestManager = requestManager;
            _gameSession = gameSession;
            _eventAggregator = eventAggregator;
        }

        public async Task<UserBonusesResponse> GetUserBonusesAsync()
        {
            // The loaded event is posted asynchronously, so listeners may see the bonuses before
            // or after the caller continues with the returned reply.
            var response = await _requestManager.MakeRequest<UserBonusesResponse>(RpcAddresses.GetUserBonuses, new ApiRequest.Base());
            _eventAggregator.SendMessageAsync(new UserBonusesLoadedEvent(response));
            return response;
        }

        /// <summary>
        /// An empty bonusType is sent as it is. The facade passes an empty string for bonuses whose
        /// type is null.
        /// </summary>
        public async Task<CollectBonusResponse> CollectUserBonusAsync(int bonusId, string bonusType = "")
        {
            var response = await _requestManager.MakeRequest<CollectBonusResponse>(RpcAddresses.CollectUserBonus, new ApiRequest.CollectBonus { bonus_id = bonusId, bonus_type = bonusType });
            _eventAggregator.SendMessageAsync(new UserBonusCollectedEvent(response));
            return response;
        }

        public Task<CreateBonusResponse> CreateMysteryGiftBonusAsync()
        {
            return _requestManager.MakeRequest<CreateBonusResponse>(RpcAddresses.CreateMysteryGift, new ApiRequest.Base());
        }

        /// <summary>
        /// Loads the mystery gift level into the session; a failed load leaves it as it was.
        /// </summary>
        public async Task GetMysteryGiftLevelAsync()
        {
            // Every exception is swallowed, including the NullReferenceException thrown when the
            // reply is null, so callers never see a failure from this call.
            try
            {
                var response = await _requestManager.MakeRequest<MysteryGiftLevelResponse>(RpcAddresses.GetMysteryGiftLevel, new ApiRequest.Base());
                _gameSession.MysteryGiftLevel = response.level;
            }
            catch (System.Exception)
            {
            }
        }

        public Task<SuperBonusInfoResponse> GetSuperBonusInfoAsync(string bonusType)
        {
            // The wheel's kind travels as the name of a Named request.
            return _requestManager.MakeRequest<SuperBonusInfoResponse>(RpcAddresses.GetSuperBonusInfo, new ApiRequest.Named { name = bonusType });
        }

        public Task<SpinSuperBonusResponse> SpinSuperBonusAsync()
        {
            return _requestManager.MakeRequest<SpinSuperBonusResponse>(RpcAddresses.SpinSuperBonus, new ApiRequest.Base());
        }

        public Task<SpinSuperBonusResponse> RespinSuperBonusAsync()
        {
            // Has the same reply type as a spin and differs only in the address.
            return _requestManager.MakeRequest<SpinSuperBonusResponse>(RpcAddresses.RespinSuperBonus, new ApiRequest.Base());
        }

        public Task<BonusRecoveryInfoResponse> GetBonusRecoveryInfoAsync()
        {
            return _requestManager.MakeRequest<BonusRecoveryInfoResponse>(RpcAddresses.GetBonusRecoveryInfo, new ApiRequest.Base());
        }
    }
}
