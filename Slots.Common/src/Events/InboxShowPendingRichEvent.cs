/*
 * Message wrapping one inbox MessageItem, set by the constructor and read-only to other code.
 */
using Slots.Common.Lobby.Model.InApp;

namespace Slots.Common.Events
{
    public class InboxShowPendingRichEvent
    {
        public InboxShowPendingRichEvent(MessageItem message)
        {
            Message = message;
        }

        public MessageItem Message { get; private set; }
    }
}
