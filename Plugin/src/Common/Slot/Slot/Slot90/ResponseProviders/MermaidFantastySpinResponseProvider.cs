/*
 * Converts a spin response with the base provider, then rewrites its view reels in place before
 * returning it.
 */
using System.Collections.Generic;
using Evtero;
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot90.ResponseProviders
{
    public class MermaidFantastySpinResponseProvider : SpinResponseProvider
    {
        public override SpinResponse ConvertObject(SpinGameResponse response)
        {
            SpinResponse spinResponse = base.ConvertObject(response);
            ChangeViewReels(spinResponse.ViewReels);
            return spinResponse;
        }
        /// <summary>
        /// Only the first SHORT_REELS.Length reels are touched, and a null ViewReels is left alone.
        /// </summary>
        private void ChangeViewReels(List<List<int>> viewReels)
        {
            if (viewReels == null)
            {
                return;
            }
            for (int i = 0; i < MermaidFantasyConstats.SHORT_REELS.Length; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    // A zero at cell SHORT_REELS.Length becomes 1 when the next cell is 1 and the
                    // one after is not; any other zero becomes a random ordinary icon. That case
                    // reads cells j+1 and j+2, so the reel needs two more cells after it.
                    if (viewReels[i][j] == 0)
                    {
                        if (j == MermaidFantasyConstats.SHORT_REELS.Length && viewReels[i][j+1] == 1 && viewReels[i][j+2]!=1)
                        {
                            viewReels[i][j] = 1;
                        }
                        else
                        {
                            viewReels[i][j] = MermaidFantasyUtils.GetRandomIndex();
                        }
                    }
                    // Runs after the zero replacement, so a replacement value that is a girl index
                    // is also shifted by 20.
                    if (MermaidFantasyConstats.GIRL_INDEXES.Contains(viewReels[i][j]))
                    {
                        viewReels[i][j] += 20; // animated icons order diference
                    }
                }
            }
        }
    }
}
