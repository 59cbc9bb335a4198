/*
 * Named lobby areas, numbered from Lobby as 0.
 */
namespace Slots.Common.Lobby.Model
{
    public enum RoomName
    {
        Lobby,
        Games,
        GoldenRoom,
        Xmas,
        progress
    }
}
