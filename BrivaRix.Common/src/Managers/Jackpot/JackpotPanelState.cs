/*
 * Jackpot panel display states; Invisible is 0 and is the default.
 */
namespace BrivaRix.Common.Managers.Jackpot
{
    public enum JackpotPanelState
    {
        Invisible,
        InvisibleInBonusGame,
        Visible,
        WonPrize,
        Waiting
    }
}
