/*
 * A bet multiplier option, defined entirely by GameFeature fields.
 */
namespace Slots.Common.Lobby.Model.Games
{
    public class BetMultiplier : GameFeature
    {
    }
}
