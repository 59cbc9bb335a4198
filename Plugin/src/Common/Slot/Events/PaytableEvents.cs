/*
 * Marker events announcing that the paytable opened or closed; they carry no data.
 */
namespace Plugin.Common.Slot.Events
{
    public class PaytableEvents
    {
        public class PaytableIsOpened
        {
        }

        public class PaytableIsClosed
        {
        }
    }
}
