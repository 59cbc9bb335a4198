/*
 * The part of the session that other services need: authentication state, level, coins, session
 * and lobby data, a level-change event and adding coins. The bonus info is its only settable
 * property.
 */
using System;
using Slots.Common.Authentication.Flow;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.UserInfo;

namespace Slots.Common
{
    public interface IGameSession
    {
        event Action<int> LevelChanged;

        AuthenticationState AuthenticationState { get; }
        int CurrentLevel { get; }
        long CurrentCoins { get; }
        UserBonusesResponse UserBonusInfo { get; set; }
        UserLevel UserLevel { get; }
        long FacebookRewardCoins { get; }
        SessionInfo SessionInfo { get; }
        GetGamesInfoResponse GamesInfo { get; }
        int MysteryGiftLevel { get; }

        void AddToCoins(long amount);
    }
}
