namespace BrivaRix.Common.Stages
{
    /// <summary>
    /// Structure that stores parameters for Machine Unlocked stage
    /// </summary>
    public class MachineUnlockedParams : StageParamsBase
    {
        /// Id of unlocked machine
        public int GameId { get; set; }

        /// True if unlocked machine is ready for play
        public bool IsReadyToRun { get; set; }
    }
}
