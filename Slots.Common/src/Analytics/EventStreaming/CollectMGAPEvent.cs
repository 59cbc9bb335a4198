/*
 * A class with no members; an instance carries only its type.
 */
namespace Slots.Common.Analytics.EventStreaming
{
    public class CollectMGAPEvent
    {
    }
}
