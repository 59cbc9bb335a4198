/*
 * Plays win lines through a splash line animation and keeps wild icons in excluded-line data off
 * any line by setting their Line to 0. The constructor keeps only the icon indices of the wild
 * descriptors so they can be looked up quickly. MakeRegularLineSequenceActions replaces the
 * regular line sequence with one repeating action built from the injected splash animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot104
{
	class DiamondSantaActionPlanBuilder : BaseActionPlanBuilder
	{
		private readonly List<int> _wildIcons;
		private readonly DiamondSantaSplashLineAnimation _splashLineAnimation;

		public DiamondSantaActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator,
			IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, DiamondSantaSplashLineAnimation splashLineAnimation)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
			_splashLineAnimation = splashLineAnimation;
			// Only IconIndex values are kept, so MakeExcludedLineDataItem can test each entry's
			// DrawableIndex with Contains.
			_wildIcons = wildIcons.Select(x => x.IconIndex).ToList();
		}

		protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
		{
			var item = base.MakeExcludedLineDataItem(winLine, viewReels, wildIconIndex);
			foreach (var iconIndex in item.IconsBatch)
			{
				if (_wildIcons.Contains(iconIndex.DrawableIndex))
				{
					iconIndex.Line = 0;
				}
			}
			return item;
		}

		protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
			AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
		{
			// The result is a single RepeatAction, so startWilds and stopWilds are not scheduled
			// here.
			return new List<AbstractIntervalAction>
			{
				new RepeatAction(_splashLineAnimation.StartLineAnimation(engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations, viewReels, sounds))
			};
		}
	}
}
