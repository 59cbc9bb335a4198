/*
 * Maps server message types to engine response types. It registers this slot's spin and start-game
 * providers, which rewrite reel icons, and the scatter minigame provider.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot90.ResponseProviders
{
    public class MermaidFantastyResponseFactory : ProviderFactory
    {
        public MermaidFantastyResponseFactory()
        {
            Register<SpinGameResponse, SpinResponse>(new MermaidFantastySpinResponseProvider());
            Register<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(new MermaidFantastyStartGameResponseProvider());
            Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}
