/*
 * Turns a machine's game actions into server calls. Each method builds an ApiRequest body and
 * passes it, with an RpcAddresses entry, to RequestManager.MakeRequest, returning that task. Calls
 * that only identify the machine share the Game body of type and sub-type ids; the lobby DOS calls
 * send a bare Base body. Only SpinAsync does more than forward: it awaits the reply and then
 * publishes it as a SpinResponseEvent. Every cheat parameter goes through CheatName, so a request
 * names a cheat only when a real one is chosen.
 */
using System.Threading.Tasks;
using Slots.Common.Events;
using Slots.Common.Lobby.Model.DepositBox;
using Slots.Common.Lobby.Model.DOS;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin.Model;

namespace Slots.Common.Plugin
{
    /// <summary>
    /// The requests of a running machine: start, spin, bonus steps, the double-or-nothing game of
    /// a machine (Don*) and the lobby's double-or-nothing (DOS) game.
    /// </summary>
    public class GameService
    {
        private readonly RequestManager _requestManager;
        private readonly IEventAggregator _eventAggregator;

        public GameService(RequestManager requestManager, IEventAggregator eventAggregator)
        {
            _requestManager = requestManager;
            _eventAggregator = eventAggregator;
        }

        public Task<StartGameResponse> StartGameAsync(int gameTypeId, int gameSubTypeId)
        {
            // StartGame and CancelBonusRestore send the same body and expect the same reply type;
            // only the address differs.
            return _requestManager.MakeRequest<StartGameResponse>(RpcAddresses.StartGame, Game(gameTypeId, gameSubTypeId));
        }

        public Task<StartGameResponse> CancelBonusRestore(int gameTypeId, int gameSubTypeId)
        {
            return _requestManager.MakeRequest<StartGameResponse>(RpcAddresses.CancelBonusRestore, Game(gameTypeId, gameSubTypeId));
        }

        /// <summary>
        /// Each spin's reply also goes to the SpinResponseEvent listeners (jackpot token, deposit
        /// box, double-or-nothing), on the game thread, so their faults don't fail the spin.
        /// </summary>
        public async Task<T> SpinAsync<T>(int linesCount, int betId, int featureValue, int gameTypeId, int gameSubTypeId,
            MultiplierData multiplierData, ApiRequest.Cheat cheat = ApiRequest.Cheat.None) where T : class
        {
            // T is whatever the caller expects back; the request itself is the same for every T.
            var response = await _requestManager.MakeRequest<T>(RpcAddresses.Spin, new ApiRequest.Spin
            {
                lines = linesCount,
                bet_id = betId,
                feature_value = featureValue,
                game_type_id = gameTypeId,
                game_sub_type_id = gameSubTypeId,
                multiplier = multiplierData,
                cheat = CheatName(cheat)
            });
            // The event gets the reply cast with as, so it carries null when T is not a
            // SpinGameResponse or a type derived from it.
            _eventAggregator.SendMessageAsync(new SpinResponseEvent(response as SpinGameResponse));
            return response;
        }

        public Task<T> BonusActionAsync<T>(int selection, int linesCount, int betId, int coinValue, int gameTypeId, int gameSubTypeId,
            BonusAction action = BonusAction.NORMAL, ApiRequest.Cheat cheat = ApiRequest.Cheat.None) where T : class
        {
            // The action defaults to NORMAL rather than None, so callers that omit it send NORMAL.
            return _requestManager.MakeRequest<T>(RpcAddresses.BonusAction, new ApiRequest.BonusStep
            {
                selection = selection,
                lines = linesCount,
                bet_id = betId,
                coin_value = coinValue,
                game_type_id = gameTypeId,
                game_sub_type_id = gameSubTypeId,
                action = action,
                cheat = CheatName(cheat)
            });
        }

        public Task<UserDonResponse> StartDonGameAsync(int gameTypeId, int gameSubTypeId)
        {
            // The Don calls share the machine's ids and all expect a UserDonResponse.
            return _requestManager.MakeRequest<UserDonResponse>(RpcAddresses.DonStart, Game(gameTypeId, gameSubTypeId));
        }

        public Task<UserDonResponse> DonSpinAsync(int selection, bool colors, int gameTypeId, int gameSubTypeId,
            ApiRequest.Cheat cheat = ApiRequest.Cheat.None)
        {
            // Adds the player's selection and the colors flag to the machine's ids.
            return _requestManager.MakeRequest<UserDonResponse>(RpcAddresses.DonSpin, new ApiRequest.DonSpin
            {
                selection = selection,
                colors = colors,
                game_type_id = gameTypeId,
                game_sub_type_id = gameSubTypeId,
                cheat = CheatName(cheat)
            });
        }

        public Task<UserDonResponse> DonCollectAsync(int gameTypeId, int gameSubTypeId)
        {
            return _requestManager.MakeRequest<UserDonResponse>(RpcAddresses.DonCollect, Game(gameTypeId, gameSubTypeId));
        }

        public Task<DepositBoxDataResponse> GetDepositBoxData()
        {
            // Takes no parameters, so the body is a bare Base.
            return _requestManager.MakeRequest<DepositBoxDataResponse>(RpcAddresses.GetDepositBoxData, new ApiRequest.Base());
        }

        public Task<DOSStartResponse> StartDOSGameAsync()
        {
            return _requestManager.MakeRequest<DOSStartResponse>(RpcAddresses.DosStart, new ApiRequest.Base());
        }

        public Task<DosBetResponse> BetDOSGame(string cardType, ApiRequest.Cheat cheat = ApiRequest.Cheat.None)
        {
            // card_type is passed through as given, with no check here.
            return _requestManager.MakeRequest<DosBetResponse>(RpcAddresses.DosBet, new ApiRequest.DosBet
            {
                card_type = cardType,
                cheat = CheatName(cheat)
            });
        }

        public Task<DOSCollectResponse> CollectDOS()
        {
            return _requestManager.MakeRequest<DOSCollectResponse>(RpcAddresses.DosCollect, new ApiRequest.Base());
        }

        public Task<DOSCollectResponse> CloseDos()
        {
            // Expects the same reply type as CollectDOS; only the address differs.
            return _requestManager.MakeRequest<DOSCollectResponse>(RpcAddresses.DosClose, new ApiRequest.Base());
        }

        public Task<DOSRecoveryResponse> CheckDOSRecovery()
        {
            return _requestManager.MakeRequest<DOSRecoveryResponse>(RpcAddresses.DosCheckRecovery, new ApiRequest.Base());
        }

        private static ApiRequest.Game Game(int gameTypeId, int gameSubTypeId)
        {
            // Example: type 12 and sub-type 0 give game_type_id 12 and game_sub_type_id 0.
            return new ApiRequest.Game { game_type_id = gameTypeId, game_sub_type_id = gameSubTypeId };
        }

        /// <summary>
        /// The cheat's name, or none for the values that mean no cheat.
        /// </summary>
        private static string CheatName(ApiRequest.Cheat cheat)
        {
            // C# rejects repeated case labels, so these six are distinct enum values. Each of them
            // leaves the request's cheat field null.
            switch (cheat)
            {
                case ApiRequest.Cheat.None:
                case ApiRequest.Cheat.NONE:
                case ApiRequest.Cheat.NoCheat:
                case ApiRequest.Cheat.No:
                case ApiRequest.Cheat.Niet:
                case ApiRequest.Cheat.Empty:
                    return null;
                default:
                    // Any other value sends its enum member name.
                    return cheat.ToString();
            }
        }
    }
}
