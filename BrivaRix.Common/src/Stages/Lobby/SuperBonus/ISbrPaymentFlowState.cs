/*
 * State pattern for the Sbr payment flow. Each state handles a shared context that holds the
 * current state and the callback, and it receives a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
    public interface ISbrPaymentFlowState
    {
        Task Handle(IStateContext stateContext, CancellationToken token);
    }

    public interface IStateContext
    {
        ISbrPaymentFlowState RespinFlowState { get; set; }
        ISbrCallBack CallBack { get; set; }
    }
}
