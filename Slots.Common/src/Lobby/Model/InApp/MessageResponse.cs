/*
 * Server reply with the list of in-app messages.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model.InApp
{
    public class MessageResponse
    {
        public List<MessageItem> messages { get; set; }
    }
}
