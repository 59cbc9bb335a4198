/*
 * Adds no behaviour to BaseReelsGame; the constructor only forwards the game config and the
 * re-spin limit, which defaults to zero.
 */
using Newtonsoft.Json;
using Plugin.Common.Slot.Slot.Slot74;
using Plugin.Common.Slot.Slot.Slot73;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using XLog;

namespace ReelsEngine.BaseGame
{
    class Slot74ReelsGame : BaseReelsGame
    {

        public Slot74ReelsGame(IGameConfig gameConfig, int maxReSpinsQuantity = 0)
            : base(gameConfig, maxReSpinsQuantity)
        {
        }
    }
}
