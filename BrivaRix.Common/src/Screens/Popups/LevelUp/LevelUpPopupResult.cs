/*
 * Level-up popup outcomes; Close is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups.LevelUp
{
    public enum LevelUpPopupResult
    {
        Close,
        CloseAndShare
    }
}
