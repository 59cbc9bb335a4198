/*
 * Transposes the spin reel strips from the game config, taking the regular spin config when it has
 * them and the static config otherwise. It hands the result to the icon enumerator when the
 * environment is processed.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasyConfiguredSpinedReelsComponent : EnvironmentComponent
    {
        public List<List<int>> RegularSpinReels { get; private set; }
        private IGameConfig _gameConfig;

        public override void Load(LoadContext context)
        {
            _gameConfig = context.ReelsGame.GameConfig;
            RegularSpinReels = TransformSpinnedReels(_gameConfig.RegularSpinConfig.SpinedReels ??
                                                     _gameConfig.StaticConfig.SpinedReels);
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.IconEnumerator.SetSpinedReels(RegularSpinReels);
        }

        /// <summary>
        /// Turns a per-reel array of strips into rows of one symbol per reel, cut to the shortest
        /// strip: [[1,2,3],[4,5]] becomes [[1,4],[2,5]]. Min throws on an empty array.
        /// </summary>
        private static List<List<int>> TransformSpinnedReels(int[][] reels)
        {
            var res = new List<List<int>>();
            int minDim = reels.Min(x => x.Length);
            for (int i = 0; i < minDim; ++i)
            {
                res.Add(reels.Select(x => x[i]).ToList());
            }
            return res;
        }
    }
}
