/*
 * Selects which settings sub-stage opens; Settings is zero, the default.
 */
namespace BrivaRix.Common.Stages.Lobby
{
    public enum SettingsSubStageType
    {
        Settings,
        AccountRestore
    }
}
