/*
 * Ranks blocking action priority from Low (0, default) to Highest (3).
 */
namespace BrivaRix.Common.Stages.Lobby
{
    public enum BlockingActionPriorityType
    {
        Low = 0,
        Normal,
        High,
        Highest,
    }
}
