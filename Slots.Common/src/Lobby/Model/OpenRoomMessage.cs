/*
 * Message carrying the configuration entries of an opened room.
 */
using System.Collections.Generic;

namespace Slots.Common.Lobby.Model
{
    public class OpenRoomMessage
    {
        public List<RoomConfiguration> configuration { get; set; }
    }
}
