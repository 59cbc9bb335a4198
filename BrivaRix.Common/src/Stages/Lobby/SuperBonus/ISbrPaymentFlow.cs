/*
 * Starts the respin flow from a given state and can cancel it.
 */
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
    public interface ISbrPaymentFlow
    {
        Task StartRespinFlow(ISbrPaymentFlowState flowState);

        void Cancel();
    }
}
