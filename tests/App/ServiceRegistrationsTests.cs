/*
 * Drives one logged-in player through the lobby, game, bonus, contest and jackpot services from
 * the app's static container, and checks each answer against the others. A listener is added to
 * the event aggregator before the server object is made and removed after it is disposed, so it
 * counts only this test's spin events. The calls must run in order: the machine and bet depend on
 * the user's level, and each balance check is recomputed from the spin's totals and the collected
 * bonus.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common;
using Slots.Common;
using Slots.Common.API.Model.Jackpot;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.Events;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Contests.Response;
using Slots.Common.Network;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// The server's services as the started app's container wires them, against the game server
    /// stand-in started where the app's dynamic config points (servers:game_server_url).
    /// </summary>
    [Collection("App")]
    public class ServiceRegistrationsTests
    {
        /// <summary>
        /// Takes the App collection's fixture so xUnit supplies it; nothing is kept from it.
        /// </summary>
        public ServiceRegistrationsTests(AppFixture app)
        {
        }

        [Fact]
        public async Task EachServiceFamilyReachesTheServer()
        {
            var heard = new Heard();
            Static.Get<IEventAggregator>().AddListener(heard);
            using (var server = new StandInServer())
            {
                // A fresh GUID each run keeps this login apart from other tests' logins.
                var session = await server.LogIn(Guid.NewGuid().ToString());
                Assert.Equal(AuthenticationState.LoggedIn, session.AuthenticationState);

                var lobby = Static.Get<LobbyService>();
                var games = Static.Get<GameService>();
                var user = await lobby.GetUserInfoAsync();
                // Takes the first sub-game of the first game whose level requirement the user
                // meets; a user at level 3 may take a machine with levelTypeId 1 but not 5.
                var machine = (await lobby.GetGamesInfoAsync()).games[0].subGames.First(g => g.levelTypeId <= user.userLevel.level);
                var start = await games.StartGameAsync(machine.gameTypeId, machine.gameSubTypeId);
                // The bet is filtered by level in the same way.
                var bet = start.availableBets.First(b => b.levelId <= user.userLevel.level);
                var spin = await games.SpinAsync<SpinGameResponse>(start.linesCount, bet.id, (int)bet.value, machine.gameTypeId, machine.gameSubTypeId, null);
                // Once per answered spin, on the game thread.
                await Static.Get<Dispatch>().ToGameThreadAsync(() => { });
                // The empty action is awaited on the game thread so the count is read after the
                // spin event's handler has run there.
                Assert.Equal(1, heard.Count);
                // Expected balance is the starting balance minus the bet plus the win, for example
                // 1000 - 50 + 20 = 970.
                var balance = user.userStatus.balance - spin.totalbet + spin.totalWin;
                var after = await lobby.GetUserInfoAsync();
                Assert.Equal(balance, after.userStatus.balance);
                // Assert.Same requires the session to hold the very object the lobby's answer
                // returned.
                Assert.Same(after.userInfo, session.UserInfo);

                var bonuses = Static.Get<BonusService>();
                // A new mystery gift must appear among the user's bonuses, raise the balance by
                // its value when collected, and then leave the list.
                var gift = (await bonuses.CreateMysteryGiftBonusAsync()).bonus;
                Assert.Contains((await bonuses.GetUserBonusesAsync()).userBonuses, b => b.bonusId == gift.bonusId);
                var collected = await bonuses.CollectUserBonusAsync(gift.bonusId);
                Assert.Equal(balance + collected.bonusValue, (await lobby.GetUserInfoAsync()).userStatus.balance);
                Assert.DoesNotContain((await bonuses.GetUserBonusesAsync()).userBonuses, b => b.bonusId == gift.bonusId);

                // The server runs one contest over every machine and one jackpot over the machines past the free ones.
                var contests = Static.Get<ContestService>();
                var contest = Assert.Single(await contests.GetContestsAsync(session.CurrentLevel, machine.gameSubTypeId));
                Assert.Contains(machine.gameSubTypeId, contest.contestListEntity.gameSubtypeId);
                // The jackpot list and its static info must agree on the single jackpot's id, and
                // the machine picked by the level filter must not be one of its machines.
                var jackpots = await Static.Get<JackpotApi>().GetJackpots();
                var jackpot = Assert.Single(jackpots.jackpots);
                var info = Assert.Single(jackpots.static_data.JackpotsInfo);
                Assert.Equal(jackpot.jackpot_id, info.jackpot_id);
                Assert.DoesNotContain(info.MachinesInfo, m => m.machine_id == machine.gameSubTypeId);
            }
            Static.Get<IEventAggregator>().RemoveListener(heard);
        }

        /// <summary>
        /// Handle increments the plain Count field once per SpinResponseEvent.
        /// </summary>
        private class Heard : IListener<SpinResponseEvent>
        {
            public int Count;

            public void Handle(SpinResponseEvent message)
            {
                Count++;
            }
        }
    }
}
