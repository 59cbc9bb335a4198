/*
 * Registers the three response converters this slot uses with the base factory, pairing each
 * server message type with its engine type and using a slot-specific converter for the start-game
 * response.
 */
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot91;

internal class Game91NetAPIProviderFactory : ProviderFactory
{
    public Game91NetAPIProviderFactory()
    {
        Register<SpinGameResponse, SpinResponse>(new SpinResponseProvider());
        Register<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(
            new Slot91StartGameResponseProvider());
        Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
    }
}
