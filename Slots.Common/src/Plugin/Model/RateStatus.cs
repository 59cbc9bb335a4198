/*
 * The rate-us states that SpinGameResponse carries in RateStatusEnum; None is the default value 0.
 */
namespace Slots.Common.Plugin.Model
{
    public enum RateStatus
    {
        None,
        BeforeFirstWin,
        NotShowedRateUs,
        Show,
        NotShow,
        Potential
    }
}
