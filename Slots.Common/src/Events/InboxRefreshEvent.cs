/*
 * Data-free message class; its type is its whole content.
 */
namespace Slots.Common.Events
{
    public class InboxRefreshEvent
    {
    }
}
