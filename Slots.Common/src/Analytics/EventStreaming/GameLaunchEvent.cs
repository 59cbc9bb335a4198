/*
 * GameLaunchEvent is an empty class with no members and no base type, so it carries no data.
 */
namespace Slots.Common.Analytics.EventStreaming
{
    public class GameLaunchEvent
    {
    }
}
