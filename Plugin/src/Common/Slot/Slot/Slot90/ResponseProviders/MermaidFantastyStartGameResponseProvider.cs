/*
 * Converts the start-game response with the base provider, then adjusts icons in place. In
 * InitialReels, any 1 in the first three cells of each reel becomes a random ordinary icon. In
 * both InitialReels and SpinedReels, girl icons in the leading cells are shifted by 20. The
 * replacement runs before the shift, so a replacement value found in GIRL_INDEXES is shifted too.
 */
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace Plugin.Common.Slot.Slot.Slot90.ResponseProviders
{
    class MermaidFantastyStartGameResponseProvider : StartGameResponseProvider
    {
        public override StartGameResponse ConvertObject(Slots.Common.Plugin.Model.StartGameResponse response)
        {
            StartGameResponse startGameResponse = base.ConvertObject(response);
            ChangeIconsOnShortInitReels(startGameResponse.InitialReels);
            ChangeIconsOnShortReels(startGameResponse.InitialReels);
            ChangeIconsOnShortReels(startGameResponse.SpinedReels);
            return startGameResponse;
        }

        /// <summary>
        /// There is no null check here, so InitialReels must be non-null and each of its reels must
        /// have at least three cells.
        /// </summary>
        private void ChangeIconsOnShortInitReels(List<List<int>> spinedReels)
        {
            foreach (var reel in spinedReels)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (reel[i] == 1)
                    {
                        reel[i] = MermaidFantasyUtils.GetRandomIndex();
                    }
                }
            }
      
        }

        /// <summary>
        /// Here SHORT_REELS.Length bounds the cell positions inside every reel, not which reels are
        /// visited. For example, with a length of 3, cells 0 to 2 of each reel are checked.
        /// </summary>
        private void ChangeIconsOnShortReels(List<List<int>> spinedReels)
        {
            if (spinedReels==null)
            {
                return;
            }
            for (int index = 0; index < spinedReels.Count; index++)
            {
                for (int i = 0; i < MermaidFantasyConstats.SHORT_REELS.Length; i++)
                {
                    if (MermaidFantasyConstats.GIRL_INDEXES.Contains(spinedReels[index][i]))
                    {
                        spinedReels[index][i] += 20; // animated icons order diference
                    }
                }
            }
        }
    }
}
