/*
 * String keys naming the free-spins, paying and mini-game scatter types.
 */
namespace Plugin.Common
{
    public class ScatterTypeConstants
    {
        public const string FREE_SPINS = "FREE_SPINS";
        public const string PAYING = "PAYING";
        public const string MINI_GAME = "MINI_GAME";
    }
}
