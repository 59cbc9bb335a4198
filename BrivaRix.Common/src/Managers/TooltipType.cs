/*
 * Tooltip kinds; DoubleXpInfo is 0 and is the default.
 */
namespace BrivaRix.Common.Managers
{
    public enum TooltipType
    {
        DoubleXpInfo,

        Menu,
        
        DepositBoxInitial,

        DoubleXpOnMaxBet
    }
}
