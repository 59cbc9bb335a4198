/*
 * Adds no behaviour to BaseReelsGame; the constructor forwards the game config and a re-spin limit
 * that defaults to zero.
 */
using Plugin.Common.Slot.Slot.Slot72;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame
{
    class Slot72ReelsGame : BaseReelsGame
    {
        public Slot72ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0)
            : base(gameConfig, maxReSpinsQuantity)
        {
        }
    }
}
