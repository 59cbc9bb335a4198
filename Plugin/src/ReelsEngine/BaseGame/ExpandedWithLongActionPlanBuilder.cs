/*
 * Overrides only the outline lookup of the base action plan builder. Each returned tuple pairs a
 * colouring line with its polyline data, and both are read from the model with the same arguments
 * so they match.
 */
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Actions;
using Evtero;
using System.Collections.Generic;
using Evtero.Graphics;
using System;
using Plugin.Common.Slot;

namespace ReelsEngine.BaseGame
{
	internal class ExpandedWithLongActionPlanBuilder : BaseActionPlanBuilder
	{
		public ExpandedWithLongActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{
		}
		
		/// <summary>
		/// With a long-icon model, full-size wilds take the reel outline for that icon and draw id;
		/// others take the single-symbol outline. Any other model uses the base behaviour.
		/// </summary>
		protected override Tuple<ColoringLine, PolylineData> GetBoundParams(bool isWildFulSize, int reelIndex, int icon, int drawId)
		{
			// A failed cast gives null instead of throwing, and the check below relies on that.
			var diffLineModel = lineModel as LongIconsLineModel;
			
			if (diffLineModel == null)
			{
				return base.GetBoundParams(isWildFulSize, reelIndex, icon, drawId);
			}
			
			if (isWildFulSize)
			{
				// Reel index and draw id are used only here, because a full-size wild outline
				// depends on where it is drawn.
				return new Tuple<ColoringLine, PolylineData>(
					diffLineModel.GetReelBoundLine(reelIndex, icon, drawId), 
					diffLineModel.GetReelBoundLineData(reelIndex, icon, drawId));
			}
			else
			{
				// Only the icon is used here, so reel index and draw id are ignored.
				return new Tuple<ColoringLine, PolylineData>(
					diffLineModel.GetSymbolBoundLine(icon), 
					diffLineModel.GetSymbolBoundLineData(icon));
			}
		}
	}
}
