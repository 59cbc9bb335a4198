/*
 * Expanding-wild variant of the scatter plan builder that decides which reels take part from the
 * positions in the win lines alone.
 */
using Evtero.Actions;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using System.Linq;
using Evtero;
using Evtero.Graphics;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.Generic;


namespace ReelsEngine.BaseGame
{
	internal class Slot50ExpandingWildActionPlanBuilder : ScatterActionPlanBuilder
	{
		public Slot50ExpandingWildActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
		}

		protected override bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
		{
			// A reel counts when any win line holds a position on it, and viewReels and wildIndxes
			// play no part. With 5 reels, index 12 falls on reel 12 % 5 = 2.
			return winLines.Any(line => 
				line.IconsIndexes
				.Select(idx => idx % reelCount)
				.Any(reelIndex => reelIndex == reel));
		}
	}
}
