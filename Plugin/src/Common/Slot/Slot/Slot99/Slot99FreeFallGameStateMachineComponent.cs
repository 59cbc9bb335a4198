/*
 * Sends the free-fall spin request, retrying through the request facade until it succeeds or is
 * cancelled, then adapts the result for the client. For free spins that are not gifts, the visible
 * reels are rewritten by Slot99Builder.ChangeIcons before the response is parsed and converted.
 */
using System;
using System.Threading.Tasks;

using Plugin.Common.Slot.Factory.Components;
using Plugin.Common.Slot.Slot.Slot57;

using ReelsEngine.BaseGame.ReelNetAPI;

using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot99
{
    internal class Slot99FreeFallGameStateMachineComponent : FreeFallGameStateMachineComponent
    {
        public override async Task<SpinResponse> DoRequest()
        {
            try
            {
                SpinGameResponse response = await _requestFacade.CallAndRepeatWhileFails(() =>
                    _gameService.SpinAsync<SpinGameResponse>(_gameFeatureManager.LinesCount, _gameFeatureManager.BetId,
                     _gameFeatureManager.FeatureValue, _gameInfo.gameTypeId, _gameInfo.gameSubTypeId, null, _cheatArea.LastCheat),
                      _cancellationTokenSource.Token);

                // The cheat is sent with one request, then reset.
                _cheatArea.LastCheat = ApiRequest.Cheat.Niet;

                if (!response.spinResult.nextSpinWillBeGift && response.spinResult.freeSpins > 0)
                {
                    // This runs before ParseResponse and Convert, so both see the changed icons.
                    Slot99Builder.ChangeIcons(response.spinResult.viewReels);
                }

                _responseWrapper.ParseResponse(response, _gameFeatureManager);
                return _respConverter.Convert<SpinGameResponse, SpinResponse>(response);
            }
            catch (OperationCanceledException)
            {
                // Cancellation yields null, which callers must handle in place of a response.
                return null;
            }
        }
    }
}
