/*
 * Room kinds by number, with Free as 0 and Xmas as 4.
 */
namespace Slots.Common.Lobby.Model.Games
{
    public enum RoomType
    {
        Free,
        Standard,
        Golden,
        Premio,
        Xmas
    }
}
