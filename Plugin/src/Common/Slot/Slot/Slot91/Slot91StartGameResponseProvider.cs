/*
 * Converts the start-game response, then replaces each id 2 at index 4 of every initial reel, and
 * each id 2 in view-reel index 4 of the initial spin, with a random id from 7 to 12 inclusive.
 */
using System;
using Plugin.Common.Slot.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot91;

internal class Slot91StartGameResponseProvider : StartGameResponseProvider
{
    private Random _random = new();

    public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(StartGameResponse gameResponse)
    {
        var startGameResponse = base.ConvertObject(gameResponse);
        // The initial reels are indexed [i][4], while the view reels below are indexed [4][i].
        for (int i = 0; i < startGameResponse.InitialReels.Count; ++i)
        {
            if (startGameResponse.InitialReels[i][4] == 2)
            {
                startGameResponse.InitialReels[i][4] = _random.Next(7, 13);
            }
        }

        for (int i = 0; i < startGameResponse.SpinResponse.ViewReels[4].Count; ++i)
        {
            if (startGameResponse.SpinResponse.ViewReels[4][i] == 2)
            {
                startGameResponse.SpinResponse.ViewReels[4][i] = _random.Next(7, 13);
            }
        }

        return startGameResponse;
    }
}
