namespace Slots.Common.Plugin
{
    /// <summary>
    /// The features a plugin may show, as the stage found them enabled.
    /// </summary>
    public class PluginFeatures
    {
        public bool IsAutoSpinEnabled { get; set; }

        public bool IsFiveOfKindEnabled { get; set; }

        public bool IsBigWinEnabled { get; set; }

        public bool IsMegaWinEnabled { get; set; }

        public bool IsPayToReplayBonusEnabled { get; set; }

        public bool IsNewRateUsTriggersEnabled { get; set; }
    }
}
