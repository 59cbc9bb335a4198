using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot;
using Plugin.MiniGame;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Lobby.Model.Games;
using SlotsCommonTests.Services;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// The lobby's game ids turned into games by SlotGameFactory and the PluginFactory below it.
    /// </summary>
    public class FactoryTests
    {
        // The app is version 1.0.0 (TestDeviceInfo).
        private readonly SlotGameFactory _factory = new SlotGameFactory(PluginRig.CreateGame(), null, null,
            new GameSession(new TestDeviceInfo()), null, new TestDeviceInfo(), new RecordingAggregator());

        private static GameSubType Game(int id, string minAppVersion = "1.0.0", string maxAppVersion = "2.0")
        {
            return new GameSubType { gameTypeId = 1, gameSubTypeId = id, minAppVersion = minAppVersion, maxAppVersion = maxAppVersion };
        }

        private string Made(int id)
        {
            return _factory.CreateSlotGame(Game(id), null, null).GetType().Name;
        }

        [Fact]
        public void IdsMakeTheirGames()
        {
            Assert.Equal("VideoSlot3", _factory.CreateSlot(Game(3)).GetType().Name);
            Assert.IsType<VideoSlotPlugin>(_factory.CreateSlot(Game(24)));

            Assert.IsType<GraphicsSlotGame<BaseReelsGame>>(_factory.CreateSlotGame(Game(38), null, null));
            Assert.IsType<MultiplierSlotGame<BaseReelsGame>>(_factory.CreateSlotGame(Game(49), null, null));
            Assert.Equal("MultiEngineSlotGame`1", Made(107));
            Assert.Equal("Slot111SlotGame`1", Made(111));
            // Every reels machine the stand-in lists is made on its reel config as the app ships it.
            foreach (var id in new GameServer.Games().MachineIds.Where(id => _factory.ContainsSlotGame(Game(id))))
            {
                Assert.NotNull(_factory.CreateSlotGame(Game(id), null, null));
            }

            // A bonus game by its slot's id, a progressive one by the slot's id and the bonus id.
            Assert.Equal("MiniGame86", _factory.CreateBonusGame(Game(86), new StartParams()).GetType().Name);
            Assert.Equal("MiniGame862", _factory.CreateBonusGame(Game(86), new StartParams { ProgressiveBonusId = 2 }).GetType().Name);
        }

        [Fact]
        public void UnknownGamesAndNewerVersionsAreRefused()
        {
            Assert.True(_factory.IsSlotSupported(Game(3)));
            Assert.True(_factory.IsSlotSupported(Game(38)));

            // A game of the slot family that needs a newer app than 1.0.0.
            Assert.False(_factory.IsSlotSupported(Game(38, "1.0.1")));
            // An older machine the server lists without its version bounds.
            Assert.False(_factory.IsSlotSupported(Game(3, maxAppVersion: null)));
            // No game for the id.
            Assert.False(_factory.IsSlotSupported(Game(37)));
            Assert.False(_factory.IsBonusGameSupported(21));
            Assert.Throws<KeyNotFoundException>(() => _factory.CreateSlotGame(Game(37), null, null));
        }
    }
}
