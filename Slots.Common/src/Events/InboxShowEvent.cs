/*
 * Data-free message class whose type alone carries the meaning.
 */
namespace Slots.Common.Events
{
    public class InboxShowEvent
    {
    }
}
