/*
 * Converts server start-game data for this slot and registers the converters used for spin,
 * start-game and scatter mini-game messages. After the base conversion, every icon id above
 * Slot111Helper.LAST_ORDINARY_ICON_ID in the view reels, spun reels and initial reels is replaced
 * in place with a random ordinary icon.
 */
using System;
using System.Collections.Generic;
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace Plugin.Common.Slot.Slot.Slot111
{

    class Slot111StartGameResponseProvider : StartGameResponseProvider
    {

        /// <summary>
        /// One random generator per provider instance, reused for every conversion.
        /// </summary>
        Random _rnd = new Random();

        public override StartGameResponse ConvertObject(Slots.Common.Plugin.Model.StartGameResponse gameResponse)
        {
            StartGameResponse resultResponse = base.ConvertObject(gameResponse);
            TransformIcons(resultResponse.SpinResponse.ViewReels);
            TransformIcons(resultResponse.SpinedReels);
            TransformIcons(resultResponse.InitialReels);
            return resultResponse;
        }

        void TransformIcons(List<List<int>> reels)
        {
            foreach (var ic in reels)
            {

                for (int i = 0; i < ic.Count; i++)
                {
                    if (ic[i] > Slot111Helper.LAST_ORDINARY_ICON_ID)
                    {
                        // Random.Next has an exclusive upper bound, so the replacement is an id
                        // from 3 to 10.
                        ic[i] = _rnd.Next(3, 11);
                    }
                }
            }
        }
    }

    class Game111NetAPIProviderFactory : ProviderFactory
    {
        public Game111NetAPIProviderFactory()
        {
            // Each registration maps a server message type to the engine type its provider
            // produces.
            Register<SpinGameResponse, SpinResponse>(new global::Plugin.Common.Slot.ReelNetAPI.SpinResponseProvider());
            Register<Slots.Common.Plugin.Model.StartGameResponse, StartGameResponse>(new Slot111StartGameResponseProvider());
            Register<ScatterMiniGameMessage, ScatterResponse>(new ScatterGameResponseProvider());
        }
    }
}
