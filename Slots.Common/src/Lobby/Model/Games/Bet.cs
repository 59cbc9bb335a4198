/*
 * A bet option; all of its data comes from GameFeature.
 */
namespace Slots.Common.Lobby.Model.Games
{
    public class Bet : GameFeature
    {
    }
}
