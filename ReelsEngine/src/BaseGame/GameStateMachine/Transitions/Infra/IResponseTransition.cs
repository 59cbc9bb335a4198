/*
 * Gives read access to the current and previous response a transition sees.
 */
namespace ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra
{
    public interface IResponseTransition<TResponse>
    {
        TResponse CurrentResponse { get; }

        TResponse PreviousResponse { get; }
    }
}
