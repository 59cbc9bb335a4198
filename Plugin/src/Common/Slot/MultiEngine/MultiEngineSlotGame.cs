/*
 * Slot game for reels games made of several reel sets. The constructor takes the per-set game
 * configs from the MultiEngineReelsGame, and the environment factory passes them to a
 * MultiEngineMachineEnvironment.
 */
using System.Collections.ObjectModel;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

using GameInfo = Plugin.Common.Slot.GameInfo;

namespace Plugin.Common.Slot.MultiEngine
{
	/// <summary>
	/// Slot game whose environment carries one game config per reel set.
	/// </summary>
	internal class MultiEngineSlotGame<T> : GraphicsSlotGame<T>
		where T : BaseReelsGame
	{
		private readonly ReadOnlyCollection<IGameConfig> _gameConfigs;

		public MultiEngineSlotGame(GameInfo gameInfo, 
			Evtero.Game game,
			T reelsGame,
			Slots.Common.Plugin.GameService gameService,
			Slots.Common.GameSession gameSession,
			IRequestFacade requestFacade,
			Evtero.Content.IHierarchicContentManager commonContentManager,
			Factory.Components.CommonComponentsBuilder componentBuilder,
			Slots.Common.IEventAggregator eventAggregator,
			params Components.SlotComponent[] components)
			: base(gameInfo, game, reelsGame, gameService, gameSession, requestFacade, commonContentManager, componentBuilder, eventAggregator, components)
		{
			// reelsGame must be a MultiEngineReelsGame; otherwise the next line fails on null.
			var multiEngineReelsGame = reelsGame as MultiEngineReelsGame;
			_gameConfigs = multiEngineReelsGame.GameConfigs;
		}

		/// <summary>
		/// Building the multi-engine environment here lets the multi-engine components cast
		/// MachineEnvironment to MultiEngineMachineEnvironment without failing.
		/// </summary>
		protected override void CreateMachineEnviroment()
		{
			_gameEnviroment = new MultiEngineMachineEnvironment(_loadContext, _respConverter, _gameConfigs);
		}
	}
}
