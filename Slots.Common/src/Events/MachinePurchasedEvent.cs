/*
 * Message with one game sub-type id, set only by its constructor.
 */
namespace Slots.Common.Events
{
    public class MachinePurchasedEvent
    {
        public MachinePurchasedEvent(int gameSubTypeId)
        {
            GameSubTypeId = gameSubTypeId;
        }

        public int GameSubTypeId { get; private set; }
    }
}
