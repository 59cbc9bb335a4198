/*
 * Parameters for the settings sub-stage. An AccountRestore Type skips the settings popup.
 */
namespace BrivaRix.Common.Stages.Lobby
{
    public class SettingsSubStageParams : StageParamsBase
    {
        public SettingsSubStageParams(SettingsSubStageType type)
        {
            Type = type;
        }

        public SettingsSubStageType Type { get; set; }
    }
}
