/*
 * A stacked reels game that adds one extra step whenever the scatter state exits.
 */
using Evtero.States;


using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Slot.Slot98
{
    internal class Slot98ReelsGame : StackedReelsGame
    {
        public Slot98ReelsGame(IGameConfig gameConfig, int winAnimDelay)
            : base(gameConfig, winAnimDelay)
        {
        }

        protected override void CreateScatterLogic()
        {
            base.CreateScatterLogic();
            // Runs after the base scatter setup so GameLogic.Scatter exists; each scatter exit
            // calls SetSpinnedReels(true, false).
            GameLogic.Scatter.Exited += () => SetSpinnedReels(true, false);
        }
    }
}
