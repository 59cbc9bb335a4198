/*
 * Pool status with upper-case Value texts that differ from the member names in case.
 */
namespace BrivaRix.Common.Managers.Jackpot
{
    using Slots.Common.Helpers;

    public enum PoolStatus
    {
        [Value("ACTIVE")]
        Active,

        [Value("CLOSED")]
        Closed
    }
}
