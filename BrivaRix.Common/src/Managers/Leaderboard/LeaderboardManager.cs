/*
 * Serves a level-ranked leaderboard from a CacheWithPolling that reloads it at a thirty-minute
 * interval. The cache only advances in Update while the session is authenticated, and
 * GetLeaderboardAsync returns its current items. ReloadLeaderboardAsync is the loader that turns
 * the lobby service's high scores into ScoreboardEntryData.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Stages.Lobby.Friends;
using Evtero;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model;
using Slots.Common.Utils;
using XLog;

namespace BrivaRix.Common.Managers.Leaderboard
{
	public class LeaderboardManager
	{
		private static readonly Logger Log = LogManager.Default.GetLogger(typeof(LeaderboardManager).Name);

		private readonly LobbyService _lobbyService;
		private readonly GameSession _gameSession;
		private readonly ISocialService _socialService;

		private readonly CacheWithPolling _leaderboardCache;

		private readonly TimeSpan _updateInterval = TimeSpan.FromMinutes(30);

		public LeaderboardManager(LobbyService lobbyService, ISocialService socialService, GameSession gameSession)
		{
			_socialService = socialService;
			_lobbyService = lobbyService;
			_gameSession = gameSession;

			_leaderboardCache = new CacheWithPolling(_updateInterval);
			_leaderboardCache.SetLoaderFunc(ReloadLeaderboardAsync);
		}

		public Task<ScoreboardEntryData[]> GetLeaderboardAsync()
		{
			return _leaderboardCache.GetItemsAsync<ScoreboardEntryData[]>();
		}

		public void Update(GameTime time)
		{
			if (_gameSession.AuthenticationState == AuthenticationState.Authenticated)
			{
				_leaderboardCache.HandleTick();
			}
		}

		private async Task<ScoreboardEntryData[]> ReloadLeaderboardAsync()
		{
			try
			{
				// ConfigureAwait(false) means the ranking after this await may run on a pool
				// thread rather than the caller's context. Entries are sorted by level, highest
				// first, and Place is the 1-based sorted position, so levels 5, 9, 9 give places 1
				// and 2 to the nines and 3 to the five. Avatar URIs are built only when an entry
				// asks for a size.
				var leaderboard = await _lobbyService.GetHighScores().ConfigureAwait(false);
				//LEADERBOARD SHOULD BE LOADED ASYNCHRONOUSLY!
				//DO NOT USE UI ELEMENTS HERE
				return leaderboard
					.OrderByDescending(t => t.level)
					.Select((x, i) => new ScoreboardEntryData(size => _socialService.GetUserAvatarUri(x.userSnId, size.Width, size.Height))
					{
						Name = x.GetFullName(),
						Level = x.level,
						Place = i + 1,
						Id = x.userSnId
					}).ToArray();
			}
			catch (Core.AppException ex)
			{
				// Only AppException is logged before being rethrown; other exceptions leave the
				// loader unlogged.
				Log.Error("ReloadLeaderboardAsync ", ex);
				throw ex;
			}
		}
	}
}
