/*
 * Sizes the reel area in whole symbols with no extra lines, and gives every reel a stop easing
 * that stays at its start value.
 */
using System;
using Evtero;

namespace ReelsEngine
{
	internal class Slot57InternalReelsConfig : InternalReelsConfig
	{
		public Slot57InternalReelsConfig (IReelsConfig config)
			: base(config)
		{
			this.config = config;

			additionalLines = (int)(System.Math.Abs(config.Offset.Y) / config.SymbolSize.Y);
			// AdditionalLines is 0 here, so with a slot height of 400 and a symbol height of 134,
			// ceil(2.99) gives 3 lines and a height of 402.
			lineCount = (int)System.Math.Ceiling((double)(config.SlotSize.Y / config.SymbolSize.Y)) + AdditionalLines;
			slotSize = new Vector2D (config.SlotSize.X, config.SymbolSize.Y * (lineCount - AdditionalLines));
		}

		public override int AdditionalLines
		{
			get 
			{ 
				return 0;
			}
		}

		public override Func<float, float, float, float> GetStopEasing(int reelIndex)
		{
			return (float time, float start, float dx) => 
			{ 
				return start;
			};
		}
	}
}
