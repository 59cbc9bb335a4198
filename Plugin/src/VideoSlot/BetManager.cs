/*
 * Feature manager whose selectable bet list keeps only the candidates that are Bet instances.
 * Other feature types that the base constructor offers are dropped.
 */
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
	public class BetManager : GameFeatureManager
	{
		public BetManager(int subGameId, StartGameResponse startConfig, GameSession gameSession,
			IEventAggregator eventAggregator, int lineStep = 1) : base(subGameId, startConfig, gameSession, eventAggregator, lineStep)
		{
		}

		protected override void AddGameFeatures(GameFeature feature)
		{
			var bet = feature as Bet;

			if (bet != null)
			{
				_availableBets.Add(bet);
			}
		}
	}
}
