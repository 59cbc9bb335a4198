/*
 * Lists the outcomes an action can finish with; Success is zero, the default.
 */
namespace BrivaRix.Common.Stages.Lobby
{
    public enum CompletedStatus
    {
        Success,
        Cancel,
        Exception,
        Completed,
    }
}
