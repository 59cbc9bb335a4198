/*
 * Spin-response conversion for Slot 93, plus the factory that registers it.
 * Slot93SpinResponseProvider runs the base conversion, then passes each ViewReels list to
 * IconConverter.TransformReel; that step is skipped when ViewReels is null. The factory maps spin,
 * start-game and scatter mini-game messages to their providers, with Slot 93 providers for the
 * first two.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot93
{
    public class Slot93SpinResponseProvider : SpinResponseProvider
    {
        public override SpinResponse ConvertObject(SpinGameResponse response)
        {
            SpinResponse spinResponse = base.ConvertObject(response);
            if (spinResponse.ViewReels != null)
            {
                foreach (List<int> reel in spinResponse.ViewReels)
                {
                    IconConverter.TransformReel(reel);
                }
            }
            return spinResponse;
        }
    }

    public class Slot93ResponseProviderFactory : ProviderFactory
    {
        public Slot93ResponseProviderFactory()
        {
            Register<SpinGameResponse, SpinResponse>(new Slot93SpinResponseProvider());
            Register<Slots.Common.Plugin.Model.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(
                new Slot93StartGameResponseProvider());
            Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}
