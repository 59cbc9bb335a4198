using Evtero.States;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.States
{
    /// <summary>
    /// A state of the machine given (it adds itself) that asks for a spin on entering; the response
    /// becomes the current one and is offered to the transitions.
    /// </summary>
    public class MakeRequest<TResponse> : ResponseState<TResponse>
    {
        public MakeRequest(StateMachine stateMachine, ISpinRequestor<TResponse> spinRequestor, ResponseHolder<TResponse> responseHolder, string id)
            : base(responseHolder, id)
        {
            stateMachine.AddState(this);
            Entered += async () =>
            {
                var response = await spinRequestor.DoRequest();
                responseHolder.Set(response);
                stateMachine.PostEvent(new ResponseEvent<TResponse>(response));
            };
        }
    }
}
