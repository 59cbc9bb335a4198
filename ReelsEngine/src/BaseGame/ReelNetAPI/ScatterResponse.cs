using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// The scatter mini game's reply: the features to choose from and the one chosen.
    /// </summary>
    public class ScatterResponse
    {
        public List<ScatterInfo> ScatterInfos { get; set; }
        public List<long> PossibleWins { get; set; }
        public int Choose { get; set; }
        public double ProgressivePrize { get; set; }
    }
}
