/*
 * Result of the machine purchase stage; Succeed tells whether the machine was bought.
 */
namespace BrivaRix.Common.Stages.BuyMachine
{
    public class BuyMachineSubStageResult : BuyProductStageResultBase
    {
        public bool Succeed { get; set; }
    }
}
