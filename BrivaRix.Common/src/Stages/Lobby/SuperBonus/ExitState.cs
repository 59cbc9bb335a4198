/*
 * Terminal state: Handle does nothing and returns an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
	public class ExitState : ISbrPaymentFlowState
	{
		public Task Handle(IStateContext stateContext, CancellationToken token)
		{
			return Task.FromResult(0);
		}
	}
}
