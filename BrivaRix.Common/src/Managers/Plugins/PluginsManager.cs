/*
 * Holds the root game catalogue, which is the entry with id 1, and answers lookups about its
 * sub-games. SetGamesInfo replaces the catalogue only when its sub-game list differs, then
 * rebuilds an array that maps each gameSubTypeId to its index in subGames. GetGameInfo and the
 * id-based checks go through that array, so it must be built before they run, either from the
 * session or by a SetGamesInfo call. Other methods combine user level, upcoming and maintenance
 * flags, room type and plugin-factory support into lock, availability, contest and golden-room
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Plugin.Common;
using Slots.Common;
using Slots.Common.Exceptions;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Games;
using BrivaRix.Common.FeaturesChecker;

namespace BrivaRix.Common.Managers.Plugins
{
	public class PluginsManager : IPluginsManager
	{
		private readonly GameSession _session;
		private readonly IPluginFactory _factory;
		private readonly EventAggregator _eventAggregator;
		private readonly FeaturesChecker.FeaturesChecker _featuresChecker;

		/// <summary>
		/// Indexed by gameSubTypeId; each value is that game's position in subGames, or -1 when no
		/// game has that id.
		/// </summary>
		private int[] _gamesSubTypesMap; //mapping sub_id to index in Games list
		private GameType _gameInfo;

		public List<GameSubType> Games
		{
			get { return _gameInfo.subGames; }
		}

		public GameType RootGame
		{
			get { return _gameInfo; }
		}

		public PluginsManager(GameSession session, PluginFactory factory, EventAggregator eventAggregator, FeaturesChecker.FeaturesChecker featuresChecker)
		{
			_session = session;
			_factory = factory;
			_eventAggregator = eventAggregator;
			_featuresChecker = featuresChecker;

			if (_session.GamesInfo != null)
			{
				SetGamesInfo(_session.GamesInfo);
			}
		}

		public bool SetGamesInfo(GameType gamesInfo)
		{
			return UpdateGamesInfo(gamesInfo);
		}

		public bool SetGamesInfo(GetGamesInfoResponse getGamesInfoResponse)
		{
			try
			{
				// First throws when no entry has id 1; that failure and any failure of the update
				// are reported with a listing of every received game id and name.
				var gamesInfo = getGamesInfoResponse.games.First(g => g.id == 1);
				return UpdateGamesInfo(gamesInfo);
			}
			catch (Exception ex)
			{
				var gamesCount = getGamesInfoResponse.games.Count;
				var builder = new StringBuilder();
				foreach (var game in getGamesInfoResponse.games)
				{
					builder.AppendLine(string.Format("gameId={0}; name={1}\n", game.id, game.name));
				}
				Slots.Common.Analytics.Analytics.Instance.ExceptionOccured(ex);
				throw new AnalyticException(string.Format("Error:{0}\ngetGamesInfoResponse.games.Count={1}\n{2}", ex.Message, gamesCount, builder), ex);
			}
		}

		private bool UpdateGamesInfo(GameType gameInfo)
		{
			//check if updated
			bool giUpdated = false;

			if (_gameInfo != null)
			{
				// Comparison is by position, so the same games in a different order count as an
				// update; the first call always updates.
				if (_gameInfo.subGames.Count != gameInfo.subGames.Count)
				{
					giUpdated = true;
				}
				else
				{
					var itemCount = _gameInfo.subGames.Count;
					for (int i = 0; i < itemCount; i++)
					{
						var oldGameInfo = _gameInfo.subGames[i];
						var newGameInfo = gameInfo.subGames[i];

						if (!GameSubType.Equals(oldGameInfo, newGameInfo))
						{
							giUpdated = true;
							break;
						}
					}
				}
			}
			else
			{
				giUpdated = true;
			}

			if (giUpdated)
			{
				_gameInfo = gameInfo;
				BuildGameSubTypeMap();
			}

			return giUpdated;
		}

		public GameSubType GetFeaturedMachine()
		{
			// Picks the featured, released, free-room game with the highest levelTypeId, or null
			// when none qualifies.
			return Games.Where(n => (n.featureGame && !n.upcomming && n.roomType == RoomType.Free))
					.OrderByDescending(n => n.levelTypeId)
					.ToList()
					.FirstOrDefault();
		}

		private void BuildGameSubTypeMap()
		{
			// subGames must not be empty, since Max throws on an empty sequence. Example: ids 3
			// and 1 at positions 0 and 1 give max 3, an array of length 4, and the final map [-1,
			// 1, -1, 0].
			var maxSubType = _gameInfo.subGames.Select(info => info.gameSubTypeId).Max();

			_gamesSubTypesMap = new int[maxSubType + 1];
			// The top index is left out here because the game with the maximum id fills it below.
			for (int i = 0; i < maxSubType; i++)
			{
				_gamesSubTypesMap[i] = -1;
			}

			for (int i = 0; i < _gameInfo.subGames.Count; i++)
			{
				var info = _gameInfo.subGames[i];
				_gamesSubTypesMap[info.gameSubTypeId] = i;
			}
		}

		public bool NeedApplicationUpdate(GameSubType gameInfo)
		{
			// True for a game the player could open but the plugin factory cannot run.
			return IsAvaiable(gameInfo) && !_factory.IsSlotSupported(gameInfo);
		}

		public bool IsAvaiable(GameSubType gameInfo)
		{
			if (IsLocked(gameInfo))
			{
				return false;
			}
			if (gameInfo.upcomming)
			{
				return false;
			}
			if (gameInfo.maintenanceMode)
			{
				return false;
			}
			return true;
		}

		public int GetGoldenRoomLevel()
		{
			// Returns 0 when the GoldenRoom feature is off or no golden game exists; otherwise
			// returns the lowest level among golden games.
			if (!_featuresChecker.IsEnabled(FeatureType.GoldenRoom))
			{
				return 0;
			}

			var goldenGames = Games.Where(g => g.roomType == RoomType.Golden).ToArray();
			if (!goldenGames.Any())
			{
				return 0;
			}

			return goldenGames.Min(g => g.levelTypeId);
		}

		public bool IsLocked(int gameSubTypeId)
		{
			var gameInfo = GetGameInfo(gameSubTypeId);
			// An id with no game counts as locked.
			return gameInfo == null || IsLocked(gameInfo);
		}

		public bool IsLocked(GameSubType gameInfo)
		{
			// Locked only when the game's level exceeds the user's, so a level-10 game is open to
			// a level-10 user.
			return gameInfo.levelTypeId > _session.UserLevel.level;
		}

		private int GetGameIndexBySubType(int gameSubTypeId)
		{
			// Ids past the end of the map return -1, like unmapped ids.
			if (gameSubTypeId >= _gamesSubTypesMap.Length)
			{
				return -1;
			}
			return _gamesSubTypesMap[gameSubTypeId];
		}

		public bool IsGameSupported(int gameSubTypeId)
		{
			GameSubType gameInfo = GetGameInfo(gameSubTypeId);
			if (gameInfo == null)
				return false;

			return _factory.IsSlotSupported(gameInfo);
		}

		public bool ShowInContests(int gameSubTypeId)
		{
			var gameInfo = GetGameInfo(gameSubTypeId);
			if (gameInfo == null)
				return false;

			// Unlike IsAvaiable, this does not check the player's level.
			return !gameInfo.upcomming && !gameInfo.maintenanceMode && _factory.IsSlotSupported(gameInfo);
		}

		public GameSubType GetGameInfo(int gameSubTypeId)
		{
			int gameIndex = GetGameIndexBySubType(gameSubTypeId);
			if (gameIndex < 0)
			{
				return null;
			}

			return _gameInfo.subGames[gameIndex];
		}

		public int GetRoomIdForGame(int subGameId)
		{
			// Searches Games directly rather than the map; an unknown id gets room 1.
			var gameSubType = Games.FirstOrDefault(g => g.gameSubTypeId == subGameId);
			if (gameSubType != null)
			{
				return gameSubType.roomId;
			}
			return 1;
		}
	}
}
