/*
 * Game moments that can be shared to the social network, from bonuses and big wins to contests and
 * promos.
 */
namespace Slots.Common.Authentication.SocialNetwork
{
    public enum SharingEvent
    {
        SuperBonus,
        DailyBonus,
        LevelUp,
        FiveInRow,
        MegaWin,
        Scatter,
        BonusGame,
        ContestWin,
        FreeSpins,
        Promo,
        ProgressBonus
    }
}
