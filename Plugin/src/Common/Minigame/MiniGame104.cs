/*
 * Runs the three-wheel bonus unchanged under sub-game id 104.
 */
using Slots.Common.Plugin;
 
namespace Plugin.Common.Minigame
{
    class MiniGame104:MiniGame102
    {
        public MiniGame104(GameService gameService, MiniGame.StartParams startParams)
            : base(1, 104, gameService, startParams)
        { }
    }
}
