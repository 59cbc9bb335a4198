/*
 * Runs the three-wheel bonus unchanged under sub-game id 103.
 */
using Slots.Common.Plugin;
 
namespace Plugin.Common.Minigame
{
    class MiniGame103:MiniGame102
    {
        public MiniGame103(GameService gameService, MiniGame.StartParams startParams)
            : base(1, 103, gameService, startParams)
        { }
    }
}
