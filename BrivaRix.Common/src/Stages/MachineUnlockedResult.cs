namespace BrivaRix.Common.Stages
{
    /// <summary>
    /// Structure that stores results of execution of MachineUnlockedStage
    /// </summary>
    public class MachineUnlockedResult : StageResultBase
    {
        //True, if player pressed Play button
        public bool Play { get; set; }
    }
}
