/*
 * Jackpot pool names; each member carries a Value attribute whose text equals its name. None is 0
 * and is the default.
 */
namespace BrivaRix.Common.Managers.Jackpot
{
    using Slots.Common.Helpers;

    public enum JackpotPoolName
    {
        [Value("None")]
        None,

        [Value("Minor")]
        Minor,

        [Value("Major")]
        Major,

        [Value("Grand")]
        Grand,

        [Value("Super")]
        Super,

        [Value("Ultimate")]
        Ultimate
    }
}
