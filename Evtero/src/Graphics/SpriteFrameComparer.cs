/*
 * Orders sprite frames by source-rectangle area, largest first, because Compare subtracts x's area
 * from y's.
 */
using System.Collections.Generic;

namespace Evtero.Graphics
{
	internal class SpriteFrameComparer : IComparer<SpriteFrame>
	{
		
		public int Compare (SpriteFrame x, SpriteFrame y)
		{
			return (y.sourceRectangle.Width * y.sourceRectangle.Height) - 
				(x.sourceRectangle.Width * x.sourceRectangle.Height);
			
		}
	}
}
