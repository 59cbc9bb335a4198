/*
 * Sends the spin request for the free-fall game. The facade repeats the call while it fails,
 * passing the line count, bet, multiplier, game type and subtype, bet multiplier data and any
 * pending cheat. After a response arrives, the cheat is reset so it applies to one spin only. The
 * response is then parsed into the feature manager and converted to the engine's SpinResponse.
 */
namespace Plugin.Common.Slot.Slot.Slot61
{
    using System.Threading.Tasks;
    using Evtero;
    using Plugin.Common.Slot.Slot.Slot57;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common.Plugin.Model;
    using Slots.Common.Network.ApiRequests;

    internal class Slot61FreeFallGameStateMachineComponent : FreeFallGameStateMachineComponent
    {
        public override async Task<SpinResponse> DoRequest()
        {
            try
            {
                var result = await _requestFacade.CallAndRepeatWhileFails(() =>
                    _gameService.SpinAsync<SpinGameResponse>(_gameFeatureManager.LinesCount, _gameFeatureManager.BetId,
                        _gameFeatureManager.Multiplier, _gameInfo.gameTypeId,
                        _gameInfo.gameSubTypeId,
                        new MultiplierData()
                        {
                            betMultiplierId = _gameFeatureManager.BetMultiplierId,
                            betMultiplierValue = _gameFeatureManager.FeatureValue
                        },
                            _cheatArea.LastCheat), _cancellationTokenSource.Token);

                _cheatArea.LastCheat = ApiRequest.Cheat.None;

                _responseWrapper.ParseResponse(result, _gameFeatureManager);

                return _respConverter.Convert<SpinGameResponse, SpinResponse>(result);
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation through the token yields null instead of an exception, so callers
                // must treat null as a cancelled spin.
                return null;
            }
        }
    }
}
