/*
 * Rewrites symbol ids in reel grids so that one of two ids is swapped for the other, depending on
 * whether the game is in free spins. The swap rule lives in _checkedValue and _correctedValue and
 * is chosen by SetSpinsMode. That call must run before ChangeIcons on each response. ChangeIcons
 * edits the reel lists in place. On start, the initial reels and view reels are rewritten before
 * the state machine starts. On each spin, the view reels are rewritten before the response is
 * parsed and converted, so everything downstream sees the swapped ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Network.ApiRequests;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot109
{
    internal class Slot109GameStateMachineComponent : NewGameStateMachineComponent
    {
        /// <summary>
        /// With mode true, id 14 is rewritten to 2. With mode false, id 2 is rewritten to 14.
        /// </summary>
        private const int FREE_SPINS_ZEUS_ID = 2;
        private const int ORDINARY_SPINS_ZEUS_ID = 14;
        private int _checkedValue;
        private int _correctedValue;
        /// <summary>
        /// Remembers the previous spin response, so the next SetSpinsMode call can force mode true
        /// right after the last free spin.
        /// </summary>
        private int _previousFreeSpinsCount;
        private bool _previousGiftSpinsValue;

        public override void OnSlotStarted()
        {
            var response = _respConverter.Convert<Slots.Common.Plugin.Model.StartGameResponse, StartGameResponse>(_responseWrapper.GameResponse);
            SetSpinsMode(response.SpinResponse);
            ChangeIcons(response.InitialReels);
            ChangeIcons(response.SpinResponse.ViewReels);
            _slotState.SetStateMachine(_gameStateMachine);
            _gameStateMachine.DoStart(response.SpinResponse);
        }

        public override async Task<SpinResponse> DoRequest()
        {
            try
            {
                // The spin call is retried while it fails, until the token is cancelled. The last
                // cheat chosen is sent with the request.
                var spinGameResponse = await _requestFacade.CallAndRepeatWhileFails(()=>_gameService.SpinAsync<Slots.Common.Plugin.Model.SpinGameResponse>(_gameFeatureManager.LinesCount,_gameFeatureManager.BetId,_gameFeatureManager.FeatureValue,_gameInfo.gameTypeId,_gameInfo.gameSubTypeId,null,_cheatArea.LastCheat),_cancellationTokenSource.Token);
                // The cheat is reset only after a successful call, so it is not sent again with
                // the next spin.
                _cheatArea.LastCheat = ApiRequest.Cheat.NoCheat;
                // The mode must be set before ChangeIcons, because ChangeIcons reads the swap
                // values that SetSpinsMode writes.
                SetSpinsMode(spinGameResponse.spinResult);
                ChangeIcons(spinGameResponse.spinResult.viewReels);
                _responseWrapper.ParseResponse(spinGameResponse, _gameFeatureManager);
                return _respConverter.Convert<Slots.Common.Plugin.Model.SpinGameResponse, SpinResponse>(spinGameResponse);
            }
            catch (System.OperationCanceledException)
            {
                // When the request is cancelled, the method returns null instead of a response, so
                // callers must handle null. Other exceptions still propagate.
                return null;
            }
        }

        private void SetSpinsMode(Slots.Common.Plugin.Model.SpinResult response)
        {
            // Example: freeSpins 5, totalFreeSpins 10, no gift gives true. freeSpins 10 of 10
            // gives false, because this is the first spin of the round. Any gift spin also gives
            // false.
            var isOrdinarySpins = response.freeSpins > 0 && !response.nextSpinWillBeGift && !(response.freeSpins == response.totalFreeSpins);
            // If the previous response had exactly one free spin left and no gift, mode is forced
            // to true. This holds even when this response reports 0 free spins.
            if (_previousFreeSpinsCount == 1 && !_previousGiftSpinsValue)
            {
                isOrdinarySpins = true;
            }
            SetSpinsMode(isOrdinarySpins);
            // These values are stored only after the decision, so the check above always compares
            // against the response before this one.
            _previousFreeSpinsCount = response.freeSpins;
            _previousGiftSpinsValue = response.nextSpinWillBeGift;
        }

        private void SetSpinsMode(SpinResponse response)
        {
            // The start-time variant has no total-spins check and no history. Mode is true
            // whenever free spins remain and the next spin is not a gift.
            var isOrdinarySpins = response.CurrentFreeSpins > 0 && !response.IsNextSpinWillBeGift;
            SetSpinsMode(isOrdinarySpins);
        }

        private void SetSpinsMode(bool mode)
        {
            if (mode)
            {
                _checkedValue = ORDINARY_SPINS_ZEUS_ID;
                _correctedValue = FREE_SPINS_ZEUS_ID;
            }
            else
            {
                _checkedValue = FREE_SPINS_ZEUS_ID;
                _correctedValue = ORDINARY_SPINS_ZEUS_ID;
            }
        }

        /// <summary>
        /// Walks every row and cell and replaces only cells equal to _checkedValue. An empty grid
        /// is left unchanged, and a null grid throws.
        /// </summary>
        private void ChangeIcons(List<List<int>> reels)
        {
            for (var i = 0; i < reels.Count; i++)
            {
                for (var j = 0; j < reels[i].Count; j++)
                {
                    if (reels[i][j] == _checkedValue)
                    {
                        reels[i][j] = _correctedValue;
                    }
                }
            }
        }
    }
}
