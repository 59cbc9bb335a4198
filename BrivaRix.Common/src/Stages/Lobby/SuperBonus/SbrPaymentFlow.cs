/*
 * Drives a state machine. StartRespinFlow sets the start state, then keeps calling Handle on the
 * current state, passing this flow as context and a shared token, until the current state is an
 * ExitState.
 */
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
    public class SbrPaymentFlow : ISbrPaymentFlow, IStateContext
    {
        #region Fields

        private CancellationTokenSource _tokenSource;

        #endregion

        #region Properties

        public ISbrPaymentFlowState RespinFlowState { get; set; }

        public ISbrCallBack CallBack { get; set; }

        #endregion

        #region ctors

        public SbrPaymentFlow(ISbrCallBack callBacks)
        {
            CallBack = callBacks;
            _tokenSource = new CancellationTokenSource();
        }

        #endregion

        #region ISbrPaymentFlow implementation

        public async Task StartRespinFlow(ISbrPaymentFlowState startState)
        {
            RespinFlowState = startState;
            // States move the flow forward by assigning RespinFlowState. The loop never checks the
            // token itself, so whether it stops after Cancel depends on how Handle reacts to the
            // token.
            while (!(RespinFlowState is ExitState))
            {
                await RespinFlowState.Handle(this, _tokenSource.Token);
            }
        }

        public void Cancel()
        {
            // The token source is created once per instance and never replaced, so after Cancel
            // every later run receives an already-cancelled token.
            _tokenSource.Cancel();
        }

        #endregion
    }
}
