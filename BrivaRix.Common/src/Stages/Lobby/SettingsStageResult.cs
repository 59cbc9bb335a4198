/*
 * Result of the settings sub-stage, holding a settings popup result type that is fixed at
 * construction.
 */
using BrivaRix.Common.Screens.Popups;

namespace BrivaRix.Common.Stages.Lobby
{
    public class SettingsStageResult : StageResultBase
    {
        public SettingsStageResult(SettingsPopupResultType result)
        {
            Result = result;
        }

        public SettingsPopupResultType Result { get; private set; }
    }
}
