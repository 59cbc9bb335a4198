/*
 * Contest finished popup outcomes; BackToGame is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups.Contests
{
    public enum ContestFinishedPopupResult
    {
        BackToGame,
        PlayNewContest
    }
}
