/*
 * Chooses where the lobby scroll goes: back to the previous position or to contests.
 */
namespace BrivaRix.Common.Stages.Lobby
{
    public enum LobbyScrollLocation
    {
        Previous,
        Contests
    }
}
