/*
 * After the base validation of a start-game response, replaces both the initial and the spun reel
 * grids with windows taken at random from the configured spun reel strips. Each grid keeps its row
 * count. The rebuild is skipped when the response, the config or either grid is null.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Slot.Slot66
{
    class Slot66Params : DefaultGraphicsSlotParams
    {
        private System.Random rand = new System.Random(); 
        public override void ValidateStartGameResponse(StartGameResponse gameResp, IGameConfig gameConfig)
        {
            base.ValidateStartGameResponse(gameResp, gameConfig);
            if(gameResp == null || gameConfig == null || gameResp.SpinedReels == null || gameResp.InitialReels == null)
            {
                return;
            }
            // Both grids are filled from the same SpinedReels strips of the static config, each
            // with its own random start per column.
            AssignWithSelection(ref gameResp.InitialReels, gameConfig.StaticConfig.SpinedReels);
            AssignWithSelection(ref gameResp.SpinedReels, gameConfig.StaticConfig.SpinedReels);
        }
        private void AssignWithSelection(ref List<List<int>> dest, int[][] configReels)
        {
            // dest is indexed by row first, so its row count is kept while the rows are rebuilt
            // empty and then filled one column at a time.
            var count = dest.Count;
            dest = new List<List<int>>();
            for(int i = 0; i < count; i++)
            {
                dest.Add(new List<int>());
            }
            for(int i = 0; i < SlotColumns; i++)
            {
                // The random start leaves room for count consecutive symbols. For a strip of 30
                // and count 3, Next(27) gives a start of 0 to 26, so k reaches at most 28. Each of
                // the first SlotColumns strips needs at least count entries, because a negative
                // argument makes Random.Next throw.
                var index = rand.Next(configReels[i].Length - count);
                for (int j = 0, k = index; j < count; j++, k++)
                {
                    dest[j].Add(configReels[i][k]);
                }
            }
        }
    }
}
