using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.DepositBox;
using Evtero.Content;
using Plugin.Common;
using Plugin.Common.Slot;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.DeviceInfo;
using Slots.Common.Events;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Network;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// A machine's factory and its spins as the started app's container wires them.
    /// </summary>
    [Collection("App")]
    public class SlotPlayTests
    {
        public SlotPlayTests(AppFixture app)
        {
        }

        [Fact]
        public void TheStagesShareTheSlotGameFactory()
        {
            var factory = Static.Get<IPluginFactory>();
            Assert.IsType<SlotGameFactory>(factory);
            Assert.Same(factory, Static.Get<SlotGameFactory>());
            Assert.Same(factory, Static.Get<PluginFactory>());
            // A reels machine is made on the reel config the app ships with its assets.
            Assert.NotNull(((SlotGameFactory)factory).CreateSlotGame(new GameSubType { gameTypeId = 1, gameSubTypeId = 54 }, null, null));
        }

        [Fact]
        public async Task ASpinTellsTheDepositBoxItsBalanceOnce()
        {
            var server = new GameServer.Server(TextWriter.Null, new Random(11));
            server.Start(new Uri(Static.Get<IUriResolver>().BasePath).Port);
            var events = Static.Get<IEventAggregator>();
            // The stand-in offers no optional feature and no deposit box package: this box has both.
            var box = new DepositBoxController(null, null, null, null,
                Fake<IResourceManager>.Of((m, a) => Fake<IHierarchicContentManager>.Of((n, b) => null)), null, events,
                Fake<IFeaturesChecker>.Of((m, a) => true));
            box.Initialize(null, false, false);
            var heard = new Heard();
            events.AddListener(box);
            events.AddListener(heard);
            try
            {
                Static.Get<UserSettings>().AuthenticationGuid = Guid.NewGuid().ToString();
                await Static.Get<AuthenticationFlowFacade>().LoginWithAsync(CredentialType.Anonymous);
                var lobby = Static.Get<LobbyService>();
                var games = Static.Get<GameService>();
                var user = await lobby.GetUserInfoAsync();
                var machine = (await lobby.GetGamesInfoAsync()).games[0].subGames.First(g => g.levelTypeId <= user.userLevel.level);
                var start = await games.StartGameAsync(machine.gameTypeId, machine.gameSubTypeId);
                var bet = start.availableBets.First(b => b.levelId <= user.userLevel.level);
                var spin = await games.SpinAsync<SpinGameResponse>(start.linesCount, bet.id, (int)bet.value, machine.gameTypeId, machine.gameSubTypeId, null);

                // The event reaches its listeners on the game thread.
                for (var wait = 0; wait < 200 && heard.Count == 0; wait++)
                {
                    await Task.Delay(10);
                }
                Assert.True(spin.depositBoxBalance > 0);
                Assert.Equal(spin.depositBoxBalance, box.Balance);
                Assert.Equal(spin.depositBoxBalance, (await games.GetDepositBoxData()).depositBoxUserData.coins);
                Assert.Equal(1, heard.Count);
            }
            finally
            {
                events.RemoveListener(box);
                events.RemoveListener(heard);
                server.Stop();
            }
        }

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
