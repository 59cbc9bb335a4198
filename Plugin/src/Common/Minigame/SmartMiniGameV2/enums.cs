/*
 * Two selector enums, action kinds and config reader variants, each with Default as zero.
 */
namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public enum ActionType
    {
        Default,
        ExecuterMachine,
        Manageable
    }

    public enum ConfigReaderType
    {
        Default,
        RoundWithFail,
        RoundWithNChoices,
        RoundWithoutUserSelections,
        RoundWithNCoiseWithoutUserSelection,
        RoundLobby
    }
}
