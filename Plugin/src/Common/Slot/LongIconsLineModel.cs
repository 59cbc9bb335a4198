/*
 * Line model for long icons that draws reel bounds with the symbol bound outline indexed by icon,
 * ignoring the reel index. The three-argument overloads switch to the base model's reel bounds
 * only when the draw id is listed in the expanded wilds.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Graphics;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot
{
	internal class LongIconsLineModel : DefaultLineModel
	{
		private List<int> ExpandedWilds;

		public LongIconsLineModel(PolylineSheet linesData,
			PolylineSheet symbolsBoundData,
			PolylineSheet reelsBoundData,
			float lineWidth,
			List<int> expandedWilds = null)
			: base(linesData, symbolsBoundData, reelsBoundData, lineWidth)
		{
			ExpandedWilds = expandedWilds;
		}

		public override ColoringLine GetReelBoundLine(int reelIndex, int icon)
		{
			// The reel index is unused here, so every reel gets the same outline for a given icon.
			return _drawableSymbolsBound[icon];
		}

		public override PolylineData GetReelBoundLineData(int reelIndex, int icon)
		{
			return _symbolsBoundData[icon];
		}

		public ColoringLine GetReelBoundLine(int reelIndex, int icon, int expandedDrawId)
		{
			// A null wilds list never matches, so every draw id then gets the symbol bound.
			// Calling through base picks the base model's reel bound, not the override above.
			return (ExpandedWilds != null && ExpandedWilds.Contains(expandedDrawId)) 
				? base.GetReelBoundLine(reelIndex, icon)
				: _drawableSymbolsBound[icon];
		}

		public PolylineData GetReelBoundLineData(int reelIndex, int icon, int expandedDrawId)
		{
			return (ExpandedWilds != null && ExpandedWilds.Contains(expandedDrawId))
				? base.GetReelBoundLineData(reelIndex, icon)
				: _symbolsBoundData[icon];
		}
	}
}
