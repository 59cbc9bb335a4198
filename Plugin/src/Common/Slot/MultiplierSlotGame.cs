/*
 * Spin request for games with a bet multiplier. It sends the lines count, bet, multiplier, game
 * type ids, the bet multiplier id and value, and any pending cheat. The call is repeated until it
 * succeeds or is cancelled. A successful response is parsed into the feature manager and then
 * converted to the engine's spin response. A cancelled request yields null instead of throwing.
 */
using System;
using System.Threading.Tasks;
using Evtero.Content;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Factory.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot
{
	public class MultiplierSlotGame<T> : GraphicsSlotGame<T> where T : BaseReelsGame
	{
		public MultiplierSlotGame(GameInfo gameInfo,
			Evtero.Game game,
			T reelsGame,
			Slots.Common.Plugin.GameService gameService,
			GameSession gameSession,
			IRequestFacade requestFacade,
			IHierarchicContentManager commonContentManager,
			CommonComponentsBuilder componentsBuilder,
			IEventAggregator eventAggregator,
			params SlotComponent[] components)
			: base(gameInfo, game, reelsGame, gameService, gameSession, requestFacade, commonContentManager, componentsBuilder, eventAggregator, components)
		{
		}

		protected override async Task<SpinResponse> DoSpinRequestAsync()
		{
			try
			{
				// The lambda builds a fresh request each time the facade repeats a failed call;
				// every attempt carries the same token so cancelling stops the retries.
				var response = await _requestFacade.CallAndRepeatWhileFails<SpinGameResponse>(
					() => _gameService.SpinAsync<SpinGameResponse>(
						GameFeatureManager.LinesCount,
						GameFeatureManager.BetId,
						GameFeatureManager.Multiplier,
						_gameInfo.gameTypeId,
						_gameInfo.gameSubTypeId,
						new MultiplierData
						{
							betMultiplierId = GameFeatureManager.BetMultiplierId,
							betMultiplierValue = GameFeatureManager.FeatureValue
						},
						_gameEnviroment.CheatArea.LastCheat),
					CancellationTokenSource.Token);

				// The cheat is cleared only after a response arrives, so it applies to that one
				// spin.
				_gameEnviroment.CheatArea.LastCheat = default(ApiRequest.Cheat);
				// Parsing runs before conversion, so the feature manager is updated before callers
				// see the result.
				_responseWrapper.ParseResponse(response, GameFeatureManager);
				return _respConverter.Convert<SpinGameResponse, SpinResponse>(response);
			}
			catch (OperationCanceledException)
			{
				// Callers must treat null as a cancelled spin.
				return null;
			}
		}
	}
}
