/*
 * Sends an extra spin request using the feature manager's current lines, bet and feature values,
 * and converts the server reply into a SpinResponse. It also compares two view-reel grids and
 * lists the cells whose icon changed. Initialize must supply the feature manager before
 * DoRespinRequest runs. Cancelling through the shared token source ends a request with a null
 * result rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Tuple = System.Tuple;
using ApiRequest = Slots.Common.Network.ApiRequests.ApiRequest;

namespace Plugin.Common.Slot.Slot.Slot83
{
  internal class MagicShowRespinRequestor
  {
    private readonly IRequestFacade _requestFacade;
    private readonly GameService _gameService;
    private readonly GameInfo _gameInfo;
    private readonly ResponseConverter _responseConverter;
    private readonly CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// Set only by Initialize, not by the constructor, so it stays null until Initialize is called.
    /// </summary>
    private GameFeatureManager _gameFeatureManager;

    public MagicShowRespinRequestor(
      IRequestFacade requestFacade, 
      GameService gameService, 
      GameInfo gameInfo, 
      ResponseConverter responseConverter, 
      CancellationTokenSource cancellationTokenSource)
    {
      _requestFacade = requestFacade;
      _gameService = gameService;
      _gameInfo = gameInfo;
      _responseConverter = responseConverter;
      _cancellationTokenSource = cancellationTokenSource;
    }

    public void Initialize(GameFeatureManager gameFeatureManager)
    {
      _gameFeatureManager = gameFeatureManager;
    }

    public async Task<SpinResponse> DoRespinRequest()
    {
      try
      {
        // The spin call is passed as a lambda, so the feature manager's values are read each time
        // the facade invokes it, not when DoRespinRequest begins.
        SpinGameResponse response = await (_requestFacade.CallAndRepeatWhileFails(
          () => _gameService.SpinAsync<SpinGameResponse>(
            _gameFeatureManager.LinesCount,
            _gameFeatureManager.BetId,
            _gameFeatureManager.FeatureValue,
            _gameInfo.gameTypeId,
            _gameInfo.gameSubTypeId,
            multiplierData: null,
            cheat: ApiRequest.Cheat.Empty), _cancellationTokenSource.Token));

        return _responseConverter.Convert<SpinGameResponse, SpinResponse>(response);
      }
      catch (OperationCanceledException)
      {
        // A cancelled token yields null, so callers must handle a null response. Exceptions other
        // than OperationCanceledException and its subclasses propagate.
        return null;
      }
    }

    /// <summary>
    /// Walks every cell of currentViewReels and returns (reel, row, new icon id) for each cell that
    /// differs from previousViewReels, skipping icon ids 15 and 1. previousViewReels needs at least
    /// the same reel and row counts. For example, current [4, 15, 7] against previous [4, 3, 2]
    /// yields only (0, 2, 7): the changed 15 is skipped.
    /// </summary>
    public List<Tuple<int, int, int>> GetCloningPotitions(
      List<List<int>> currentViewReels, 
      List<List<int>> previousViewReels)
    {
      List<Tuple<int, int, int>> tuples = new List<Tuple<int, int, int>>();
      for (int i = 0; i < currentViewReels.Count; i++)
      {
        for (int j = 0; j < currentViewReels[i].Count; j++)
        {
          int currentIconId = currentViewReels[i][j];
          int prevIconId = previousViewReels[i][j];
          if (currentIconId != prevIconId && currentIconId != 15 && currentIconId != 1)
          {
            tuples.Add(new Tuple<int, int, int>(i, j, currentIconId));
          }
        }
      }

      return tuples;
    }
  }
}
