/*
 * Runs the app's own services for rooms and features, contests, the jackpot, double-or-nothing,
 * bonus games and spins against a StandInServer. Each test goes through WithNewUser, which logs a
 * new user in and loads feature statuses, user info and the games list before the job runs.
 * Several calls pass ApiRequest.Cheat values so the server produces a bonus, a jackpot token, free
 * spins or a chosen double-or-nothing outcome. Balances are read through GetUserInfoAsync before
 * and after, to check exactly what was paid.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common;
using BrivaRix.Common.Bonuses;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.Rooms;
using BrivaRix.Common.Payment;
using Plugin.Common.Slot;
using Plugin.Common.Slot.ReelNetAPI;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using Slots.Common.Events.Jackpot;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Network;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Payments;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Xunit;
using FeatureStatus = Slots.Common.Lobby.Model.UserInfo.FeatureStatus;

namespace AppTests
{
    /// <summary>
    /// The lobby's, contests', jackpot's, double-or-nothing's and spins' jobs as the started app's
    /// own classes run them, against the game server stand-in on the app's configured address, for a
    /// new user each.
    /// </summary>
    [Collection("App")]
    public class ServerJobsTests
    {
        /// <summary>
        /// The fixture parameter ties the class to the App collection; the body takes nothing from
        /// it.
        /// </summary>
        public ServerJobsTests(AppFixture app)
        {
        }

        /// <summary>
        /// Feature statuses and user info are loaded after the login, and SetGamesInfo receives the
        /// games list before any job reads PluginsManager. The server is disposed whether the job
        /// completes or throws.
        /// </summary>
        private static async Task WithNewUser(Func<Task> job)
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                await Static.Get<FeaturesChecker>().LoadFeatureStatuses();
                await Static.Get<LobbyService>().GetUserInfoAsync();
                Static.Get<PluginsManager>().SetGamesInfo(await Static.Get<LobbyService>().GetGamesInfoAsync());
                await job();
            }
        }

        /// <summary>
        /// Every game must be a supported slot, machine 1 must need no app update, and the golden
        /// room must start above level 1, holding the last game.
        /// </summary>
        [Fact]
        public Task LobbyOpensEachMachineInItsRoomWithTheFeaturesOn()
        {
            return WithNewUser(async () =>
            {
                var plugins = Static.Get<PluginsManager>();
                Assert.All(plugins.Games, g => Assert.True(Static.Get<IPluginFactory>().IsSlotSupported(g), "machine " + g.gameSubTypeId));
                Assert.True(plugins.IsGameSupported(1));
                Assert.False(plugins.NeedApplicationUpdate(plugins.GetGameInfo(1)));
                Assert.True(plugins.GetGoldenRoomLevel() > 1);

                var rooms = Static.Get<IRoomsManager>();
                // UpdateRoomsInfo must report success, and the room names come back in this fixed
                // order.
                Assert.True(await rooms.UpdateRoomsInfo(null));
                Assert.Equal(new[] { RoomName.Lobby, RoomName.Games, RoomName.GoldenRoom }, rooms.GetRoomNames());
                Assert.Equal(RoomName.GoldenRoom, rooms.GetRoomNameByRoomId(plugins.GetRoomIdForGame(plugins.Games.Last().gameSubTypeId)));

                var features = Static.Get<FeaturesChecker>();
                // All six listed features are on for a new user, while MysteryGiftGroupC and the
                // XP multiplier are off.
                Assert.True(new[] { FeatureType.DOS, FeatureType.Jackpot, FeatureType.SaContests, FeatureType.DepositBox, FeatureType.GoldenRoom, FeatureType.MysteryGiftGroupB }.All(features.IsEnabled));
                Assert.False(features.IsEnabled(FeatureType.MysteryGiftGroupC));
                Assert.Equal(FeatureStatus.Off, Static.Get<GameSession>().UserInfo.GetFeature<XPMultiplier>().Status);
            });
        }

        [Fact]
        public Task ContestListsWithItsTimeLeftAndNoRankForANewPlayer()
        {
            return WithNewUser(async () =>
            {
                var contests = Static.Get<ContestsManager>();
                await contests.UpdateAsync();
                var running = contests.GetRunningContest(Static.Get<PluginsManager>().GetGameInfo(1));
                Assert.NotNull(running);
                // ttf and duration are compared in milliseconds, hence TotalMilliseconds for the
                // 59-minute lower bound. A rank of -1 is what a new player has.
                Assert.InRange(running.contestListEntity.ttf, TimeSpan.FromMinutes(59).TotalMilliseconds, running.contestListEntity.duration);
                Assert.Equal(-1, running.rank);
                var info = await contests.GetContestsInfoAsync(1, running.contestListEntity.subContestId, CancellationToken.None);
                Assert.Equal(-1, info.userInfoDto.rank);
                // A subContestId one past the running one must make the info request fail.
                await Assert.ThrowsAnyAsync<Exception>(() => contests.GetContestsInfoAsync(1, running.contestListEntity.subContestId + 1, CancellationToken.None));
            });
        }

        [Fact]
        public Task JackpotPoolsReadActiveUnderTheirNames()
        {
            return WithNewUser(async () =>
            {
                var jackpot = Static.Get<JackpotController>();
                var updated = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Action onUpdated = () => updated.TrySetResult(true);
                // Initialize loads in the background and JackpotUpdated signals when it is done.
                // The handler is removed afterwards because the controller is shared across tests.
                jackpot.JackpotUpdated += onUpdated;
                jackpot.Initialize();
                await updated.Task.WaitAsync(TimeSpan.FromSeconds(10));
                jackpot.JackpotUpdated -= onUpdated;

                // Machine 1 (a free one) opens from the lobby without the eligibility screen.
                Assert.Equal(0L, (await jackpot.TryToShowEligibility(1, 1)).Bet);
                var pools = jackpot.JackpotDataProvider.GetJackpotPoolsByMachineId(7);
                // Machine 7 must list its five pools in this order, all active, with five
                // eligibility bets at level 1.
                Assert.Equal(new[] { JackpotPoolName.Minor, JackpotPoolName.Major, JackpotPoolName.Grand, JackpotPoolName.Super, JackpotPoolName.Ultimate }, pools.Select(p => p.Name));
                Assert.All(pools, p => Assert.Equal(PoolStatus.Active, p.Status));
                Assert.Equal(5, jackpot.JackpotDataProvider.GetEligibilityBetsByMachineAndLevel(7, 1).Count);

                // A spin on the Jackpot cheat earns the mini game (JackpotMiniGameController's calls):
                // its pick names one of the game's options and pays its win.
                var token = (await Static.Get<GameService>().SpinAsync<SpinGameResponse>(20, 1, 10, 1, 7, null, ApiRequest.Cheat.Jackpot)).jackpotToken;
                var api = Static.Get<IJackpotMinigameApi>();
                var game = await api.CreateMinigame(token);
                var balance = (await Static.Get<LobbyService>().GetUserInfoAsync()).userStatus.balance;
                // PlayMinigame needs both the mini game's id and its version, as returned by
                // CreateMinigame.
                var play = (await api.PlayMinigame(game.mini_game_id, game.mini_game.version)).Data;
                // The last entry of result must be one of the first step's options, and the
                // balance must grow by exactly win_amount.
                Assert.Contains(game.mini_game.steps[0].options, o => o.option_id == play.result.Last());
                Assert.Equal(balance + (long)play.win_amount, (await Static.Get<LobbyService>().GetUserInfoAsync()).userStatus.balance);
            });
        }

        [Fact]
        public Task DoubleOrNothingPlaysARoundOnASpinsWin()
        {
            return WithNewUser(async () =>
            {
                var games = Static.Get<GameService>();
                var lobby = Static.Get<LobbyService>();
                // Machine 21 has no bonus game in the app, so no spin opens one.
                var start = await games.StartGameAsync(1, 21);
                var bet = start.availableBets[0];
                // Spins until a response has a non-zero win and no scatter; the loop has no cap.
                Func<Task<SpinGameResponse>> winningSpin = async () =>
                {
                    SpinGameResponse won;
                    do
                    {
                        won = await games.SpinAsync<SpinGameResponse>(start.linesCount, bet.id, (int)bet.value, 1, 21, null);
                    }
                    while (won.totalWin == 0 || won.spinResult.scatter);
                    return won;
                };
                var spin = await winningSpin();
                // The container holds the bonuses as IEnumerable of IBonus, and exactly one of
                // them must be a DosBonus.
                var dos = Static.Get<System.Collections.Generic.IEnumerable<IBonus>>().OfType<DosBonus>().Single();
                dos.Handle(new SpinResponseEvent(spin));
                // Handing the bonus the winning spin's response must make double-or-nothing
                // available.
                Assert.True(await dos.IsBonusAvailable);

                var balance = (await lobby.GetUserInfoAsync()).userStatus.balance;
                var round = await games.StartDOSGameAsync();
                Assert.Equal(spin.totalWin, round.originalWinAmount);
                // While a round is open the bonus needs recovery; once the round is collected it
                // no longer does.
                Assert.True(await dos.IsNeedRecovery);
                // DOS_ALWAYS makes the guess win, so a RED guess draws a red suit.
                var betResponse = await games.BetDOSGame("RED", ApiRequest.Cheat.DOS_ALWAYS);
                Assert.True(betResponse.userWin);
                Assert.Contains(betResponse.chosenCard, new[] { "HEARTS", "DIAMONDS" });
                await games.CollectDOS();
                // After one won round and a collect, the balance exceeds the balance read before
                // the round by exactly the spin's win.
                Assert.Equal(balance + spin.totalWin, (await lobby.GetUserInfoAsync()).userStatus.balance);
                Assert.False(await dos.IsNeedRecovery);

                // A round lost after three won offers double XP for the minutes its reward value
                // names (DosScreen parses them); collecting it turns double XP on.
                await winningSpin();
                await games.StartDOSGameAsync();
                // Three won bets, then DOS_REVERSE forces the fourth to lose, which brings back
                // the lose option.
                for (var i = 0; i < 3; i++)
                {
                    await games.BetDOSGame("BLACK", ApiRequest.Cheat.DOS_ALWAYS);
                }
                var lost = (await games.BetDOSGame("BLACK", ApiRequest.Cheat.DOS_REVERSE)).loseOption;
                Assert.Equal("DOUBLE_XP", lost.loseType);
                // rewardValue is a string that must parse as a positive number.
                Assert.True(int.Parse(lost.rewardValue) > 0);
                await games.CollectDOS();
                Assert.Equal(FeatureStatus.On, (await lobby.GetUserInfoAsync()).userInfo.GetFeature<XPMultiplier>().Status);
            });
        }

        /// <summary>
        /// For machines 40 and 50, a BonusGame cheat spin must open a bonus, and the plugin factory
        /// must create MiniGame40 or MiniGame50. One NORMAL action opens the bonus, then ROUND
        /// actions with rising selections follow until it closes, paying totalWin.
        /// </summary>
        [Fact]
        public Task BonusGamesOf40And50ArePlayedPickByPickAndPayTheirWin()
        {
            return WithNewUser(async () =>
            {
                var games = Static.Get<GameService>();
                var lobby = Static.Get<LobbyService>();
                // The first game's sub-games carry the info the factory needs to create each bonus
                // game.
                var machines = (await lobby.GetGamesInfoAsync()).games[0].subGames;
                foreach (var id in new[] { 40, 50 })
                {
                    var start = await games.StartGameAsync(1, id);
                    var bet = start.availableBets[0];
                    var spin = await games.SpinAsync<SpinGameResponse>(start.linesCount, bet.id, (int)bet.value, 1, id, null, ApiRequest.Cheat.BonusGame);
                    Assert.True(spin.spinResult.bonus);
                    // The bonus as the slot stage creates it. No bonus package or scene ships (its
                    // loading screen stops there), so its requests go as its StartRequest and
                    // SendSelectionRequest send them.
                    var bonus = Static.Get<IPluginFactory>().CreateBonusGame(machines.Single(g => g.gameSubTypeId == id),
                        new Plugin.MiniGame.StartParams { LinesCount = start.linesCount, Bet = bet, StartRound = spin.bonusLevel });
                    Assert.Equal("MiniGame" + id, bonus.GetType().Name);
                    Func<int, BonusAction, Task<BonusLevelResponse>> send = (selection, action) => games.BonusActionAsync<BonusLevelResponse>(
                        selection, start.linesCount, bet.id, (int)bet.value, bonus.GameId, bonus.SubGameId, action, ApiRequest.Cheat.NormalWin);
                    // A NORMAL action with the spin's bonus level must report the bonus as open.
                    Assert.Equal("OPEN", (await send(spin.bonusLevel, BonusAction.NORMAL)).bonusState);
                    var balance = (await lobby.GetUserInfoAsync()).userStatus.balance;
                    BonusLevelResponse pick;
                    var picks = 0;
                    // Sends selections 0, 1, 2 and so on until the state is CLOSED; there is no
                    // cap. More than one pick and a positive win are required.
                    do
                    {
                        pick = await send(picks++, BonusAction.ROUND);
                    }
                    while (pick.bonusState != "CLOSED");
                    Assert.True(picks > 1 && pick.totalWin > 0);
                    Assert.Equal(balance + pick.totalWin, (await lobby.GetUserInfoAsync()).userStatus.balance);
                }
            });
        }

        /// <summary>
        /// Checks that a bonus cheat opens nothing on machine 21 and that a multiplier scales the
        /// total bet. It also checks that machine 2's free spins start at ten and cost nothing, and
        /// that machine 3's scatter mini game grants at least the free spins picked.
        /// </summary>
        [Fact]
        public Task SpinsOpenOnlyTheClientsBonusesAndHonourTheCheats()
        {
            return WithNewUser(async () =>
            {
                var games = Static.Get<GameService>();
                var lobby = Static.Get<LobbyService>();
                Func<int, ApiRequest.Cheat, Task<SpinGameResponse>> spin = async (machine, cheat) =>
                {
                    var start = await games.StartGameAsync(1, machine);
                    return await games.SpinAsync<SpinGameResponse>(start.linesCount, start.availableBets[0].id, (int)start.availableBets[0].value, 1, machine, null, cheat);
                };
                // Even with the BonusGame cheat, machine 21's spin must not open a bonus.
                Assert.False((await spin(21, ApiRequest.Cheat.BonusGame)).spinResult.bonus);
                // A multiplier machine's total bet, as its GameFeatureManager counts it: the lines (its
                // bet's value) times the multiplier.
                Assert.Equal(10 * 3, (await games.SpinAsync<SpinGameResponse>(10, 1, 10, 1, 5, new MultiplierData { betMultiplierId = 1, betMultiplierValue = 3 })).totalbet);
                var bonus = (await spin(1, ApiRequest.Cheat.BonusGame)).spinResult;
                Assert.True(bonus.bonus && Static.Get<IPluginFactory>().IsBonusGameSupported(bonus.minigameId));
                // Sends a pick with the round1_loss cheat for machine 1's bonus; its result is not
                // checked.
                await games.BonusActionAsync<BonusLevelResponse>(0, 20, 1, 10, 1, 1, BonusAction.PICK_OBJECT, ApiRequest.Cheat.round1_loss);

                // Converted to the internal response, the FreeSpins cheat on machine 2 must begin
                // ten free spins from a scatter.
                var freeSpins = SpinResponseProvider.ToInternalSpinRespone(await spin(2, ApiRequest.Cheat.FreeSpins));
                Assert.True(freeSpins.IsScatter && freeSpins.FreeSpins.IsBegin);
                Assert.Equal(10, freeSpins.FreeSpins.Count);
                // VideoSlot3 asks for the pick of every scatter; this one shows the free spins given.
                var shown = await games.BonusActionAsync<ScatterMiniGameMessage>(0, 20, 1, 10, 1, 2, BonusAction.PickScatter);
                // fatures is indexed by choose, and the chosen entry must grant ten free spins.
                Assert.Equal(10, shown.fatures[shown.choose].freeSpins);
                var balance = (await lobby.GetUserInfoAsync()).userStatus.balance;
                var free = await spin(2, ApiRequest.Cheat.None);
                // A free spin has a total bet of zero and adds only its win to the balance.
                Assert.Equal(0, free.totalbet);
                Assert.Equal(balance + free.totalWin, (await lobby.GetUserInfoAsync()).userStatus.balance);

                Assert.Equal("MINI_GAME", (await spin(3, ApiRequest.Cheat.Feature)).spinResult.scatterType);
                var pick = new ScatterGameResponseProvider().ConvertObject(
                    await games.BonusActionAsync<ScatterMiniGameMessage>(1, 20, 1, 10, 1, 3, BonusAction.SELECT_INDEX));
                var picked = await spin(3, ApiRequest.Cheat.None);
                Assert.Equal(0, picked.totalbet);
                // The free spin after the pick must grant at least as many free spins as the
                // chosen scatter entry's FreeSpinCount.
                Assert.True(picked.spinResult.totalFreeSpins >= pick.ScatterInfos[pick.Choose].FreeSpinCount);
            });
        }
    }
}
