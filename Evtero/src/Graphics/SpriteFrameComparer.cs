using System.Collections.Generic;

namespace Evtero.Graphics
{
	internal class SpriteFrameComparer : IComparer<SpriteFrame>
	{
		
		/// <summary>
		/// Larger area sorts first: a 10x10 x against a 4x5 y gives 20-100 = -80.
		/// </summary>
		public int Compare (SpriteFrame x, SpriteFrame y)
		{
			return ((int)y.sourceRectangle.Width * (int)y.sourceRectangle.Height) - 
				((int)x.sourceRectangle.Width * (int)x.sourceRectangle.Height);
			
		}
	}
}
