/*
 * DOS hide choices; HideXp is zero, the default value.
 */
namespace BrivaRix.Common.Stages.DOS.Enums
{
    public enum HideState
    {
        HideXp,
        HideCoins,
        HideUndo,
        HideBuyBack,
        HideWin
    }
}
