namespace ReelsEngine.BaseGame.Config
{
    /// <summary>
    /// Which icons on which reels slow the remaining reels down.
    /// </summary>
    public interface IAnticipationConfig
    {
        int AnticipatedSpinSpeed { get; }

        int AcceleratedDuration { get; }

        int[][] AnticipationReels { get; }

        int[][] AdditionalAnticipationIcons { get; }

        int[] AnticipationIcons { get; }

        int[] MinIconsForWin { get; }

        int ContinueDurationAnticipating { get; }
    }
}
