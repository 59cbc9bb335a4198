/*
 * Reports how many coins the buy-coins sub-stage bought, or zero when nothing was bought.
 */
namespace BrivaRix.Common.Stages.BuyCoins
{
    public class BuyCoinsSubStageResult : BuyProductStageResultBase
    {
        public long Amount { get; set; }
    }
}
