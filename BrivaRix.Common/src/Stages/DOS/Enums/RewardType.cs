/*
 * Internal reward kinds; PercentOfCoins is zero, the default value.
 */
namespace BrivaRix.Common.Stages.DOS.Enums
{
    enum RewardType
    {
        PercentOfCoins,
        FreeDoubleXp,
        Undo,
        BuyBack,
        WinningCoins,
    }
}
