/*
 * Declares the catalogue of games: a games list and root game, set through two SetGamesInfo
 * overloads that return a bool. Queries take a GameSubType or a subtype id and cover lock state,
 * support, room ids, contests, the featured machine and the golden room level.
 */
using System.Collections.Generic;
using Slots.Common.Lobby.Model.Games;

namespace BrivaRix.Common.Managers.Plugins
{
    public interface IPluginsManager
    {
        List<GameSubType> Games { get; }

        GameSubType GetFeaturedMachine();

        GameSubType GetGameInfo(int gameSubTypeId);

        int GetGoldenRoomLevel();

        bool IsAvaiable(GameSubType gameInfo);

        bool IsGameSupported(int gameSubTypeId);

        int GetRoomIdForGame(int subGameId);

        bool IsLocked(GameSubType gameInfo);

        /// <summary>
        /// Id-based overload of IsLocked above.
        /// </summary>
        bool IsLocked(int gameSubTypeId);

        bool NeedApplicationUpdate(GameSubType gameInfo);

        GameType RootGame { get; }

        bool SetGamesInfo(GameType gamesInfo);

        bool SetGamesInfo(GetGamesInfoResponse getGamesInfoResponse);

        bool ShowInContests(int gameSubTypeId);
    }
}
