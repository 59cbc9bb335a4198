using System.Threading.Tasks;

namespace ReelsEngine.BaseGame.GameStateMachine
{
    /// <summary>
    /// Asks the server for a spin and gives the reels response.
    /// </summary>
    public interface ISpinRequestor<TResponse>
    {
        Task<TResponse> DoRequest();
    }
}
