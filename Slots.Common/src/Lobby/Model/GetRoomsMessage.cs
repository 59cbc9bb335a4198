/*
 * Message carrying the list of lobby rooms.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model
{
    public class GetRoomsMessage
    {
        public List<Room> rooms { get; set; }
    }
}
