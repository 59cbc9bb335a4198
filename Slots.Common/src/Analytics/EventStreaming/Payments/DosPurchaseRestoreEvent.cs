/*
 * DosPurchaseRestoreEvent is an empty class with no members and no base type.
 */
namespace Slots.Common.Analytics.EventStreaming.Payments
{
    public class DosPurchaseRestoreEvent
    {
    }
}
