using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// For slots whose scatters pay in regular spins: a spin with a scatter win (line 0) shows its
    /// pay lines and then the scatter icons outlined, as a scatter spin does.
    /// </summary>
    public class ScatterActionPlanBuilder : BaseActionPlanBuilder
    {
        public ScatterActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            if (winLines != null && winLines.Any(line => line.LineIndex == 0 && line.IconsIndexes != null))
            {
                return BuildScatterLineAnimation(winLines, viewReels, config, null, sounds);
            }
            return base.BuildRegularLineAnimation(winLines, viewReels, config, sounds);
        }
    }
}
