/*
 * Adds no behaviour to BaseReelsGame; the constructor forwards the game config and a re-spin limit
 * that defaults to zero.
 */
using Plugin.Common.Slot.Slot.Slot73;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame
{
    class Slot73ReelsGame : BaseReelsGame
    {

        public Slot73ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0)
            : base(gameConfig, maxReSpinsQuantity)
        {
        }
    }
}
