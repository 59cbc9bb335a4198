/*
 * Memberless message class; its type alone is the content sent.
 */
namespace Slots.Common.Events
{
    public class SaleEvent
    {
    }
}
