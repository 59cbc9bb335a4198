/*
 * Memberless message; nothing but its type reaches receivers.
 */
namespace Slots.Common.Events
{
    public class StartDOSEvent
    {
    }
}
