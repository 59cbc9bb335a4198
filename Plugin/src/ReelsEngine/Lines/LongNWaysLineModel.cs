/*
 * Ways line model whose reel-bound queries ignore the reel index and return the symbol outline or
 * outline data at index icon.
 */
using Evtero.Graphics;

namespace ReelsEngine.Lines
{
	internal class LongNWaysLineModel : NWaysLineModel
	{
		public LongNWaysLineModel(PolylineSheet symbolsBoundData, PolylineSheet colorData, float lineWidth)
			: base(symbolsBoundData, colorData, lineWidth)
		{
		}

		public override ColoringLine GetReelBoundLine(int reelIndex, int icon)
		{
			return _drawableSymbolsBound[icon];
		}

		public override PolylineData GetReelBoundLineData(int reelIndex, int icon)
		{
			return _symbolsBoundData[icon];
		}
	}
}
