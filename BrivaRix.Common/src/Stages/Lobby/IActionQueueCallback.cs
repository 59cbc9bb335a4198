/*
 * Lets the queue report that an action was canceled or completed.
 */
namespace BrivaRix.Common.Stages.Lobby
{
    public interface IActionQueueCallback
    {
        void OnActionCanceled();

        void OnActionCompleted();
    }
}
