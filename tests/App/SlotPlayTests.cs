/*
 * Sends a free-spins gift from one player to another through the app's gift manager and collects
 * it as the receiver. It then checks that the next free-spin-enabled machine starts with those
 * spins and charges nothing for a spin. The StandInServer object's LogIn calls decide which player
 * the following service calls act for, so their order fixes the sender and the receiver.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common;
using BrivaRix.Common.Managers.Gifts;
using Slots.Common;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Spins as the started app's container wires them.
    /// </summary>
    [Collection("App")]
    public class SlotPlayTests
    {
        public SlotPlayTests(AppFixture app)
        {
        }

        [Fact]
        public async Task AFreeSpinsGiftIsPlayedAsGiftFreeSpins()
        {
            using (var server = new StandInServer())
            {
                var receiver = Guid.NewGuid().ToString();
                var receiverSnId = (await server.LogIn(receiver)).SessionInfo.userSnId;
                // A second new GUID becomes the sender, and the send below runs as this login.
                await server.LogIn(Guid.NewGuid().ToString());
                // As FriendsSubStage sends it.
                await Static.Get<IGiftManager>().SendGiftAsync(CouponType.FreeSpin, receiverSnId);

                await server.LogIn(receiver);
                var lobby = Static.Get<LobbyService>();
                // Single requires the receiver to hold exactly the one coupon just sent.
                var collected = await Static.Get<GiftManager>().CollectGiftAsync((await lobby.GetCouponsAsync()).Single());
                // Sent with CouponType.FreeSpin, the gift is collected as CouponType.FreeSpins and
                // leaves the balance at GameServer.Users.StartingCoins.
                Assert.Equal(CouponType.FreeSpins, collected.CouponType);
                Assert.Equal(GameServer.Users.StartingCoins, (await lobby.GetUserInfoAsync()).userStatus.balance);

                // The next machine the player opens starts them, and its spins cost nothing.
                var games = Static.Get<GameService>();
                var machine = (await lobby.GetGamesInfoAsync()).games[0].subGames.First(g => g.IsFreeSpinEnabled);
                var start = await games.StartGameAsync(machine.gameTypeId, machine.gameSubTypeId);
                Assert.True(start.lastSpinResult.nextSpinWillBeGift);
                Assert.Equal((int)collected.Amount, start.lastSpinResult.giftFreeSpins);
                var bet = start.lastSpinResult.bet;
                var spin = await games.SpinAsync<SpinGameResponse>(start.linesCount, bet.id, (int)bet.value, machine.gameTypeId, machine.gameSubTypeId, null);
                Assert.Equal(0, spin.totalbet);
                // One spin uses one gift spin, so a gift of 10 leaves 9.
                Assert.Equal((int)collected.Amount - 1, spin.spinResult.giftFreeSpins);
            }
        }
    }
}
