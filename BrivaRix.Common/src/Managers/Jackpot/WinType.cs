namespace BrivaRix.Common.Managers.Jackpot
{
    using Slots.Common.Helpers;

    /// <summary>
    /// The numbers carry meaning: JP is 0 and each xNN member equals its multiplier, for example
    /// x25 is 25.
    /// Invalid (no multiplier: the jackpot itself was won) is -1; the compensation screen calls it Empty.
    /// </summary>
    public enum WinType
    {
        Invalid = -1,
        Empty = Invalid,
        JP = 0,
        x01 = 1,
        x02 = 2,
        x03 = 3,
        x05 = 5,
        x07 = 7,
        x10 = 10,
        x12 = 12,
        x15 = 15,
        x25 = 25
    }
}
