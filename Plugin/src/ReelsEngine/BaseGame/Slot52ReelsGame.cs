/*
 * Reels game that only forwards the config and the re-spin limit, default 0, to BaseReelsGame.
 */
using ReelsEngine.BaseGame.Config;

namespace ReelsEngine.BaseGame  {
    internal class Slot52ReelsGame : BaseReelsGame {
        public Slot52ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0) : base(gameConfig, maxReSpinsQuantity) {
        }
    }
}
