/*
 * Two parameterless handlers: one for a new contest, one for login.
 */
namespace BrivaRix.Common.Screens.Contests
{
    public interface IContestPanelEventHandler
    {
        void OnPlayNewContest();

        void OnLogin();
    }
}
