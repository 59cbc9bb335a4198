namespace Evtero.Graphics
{
	/// <summary>
	/// One frame of a sprite sheet: the part of the texture it takes (sourceRectangle), where that
	/// part sits inside the whole frame (offset), and the size of the whole frame (Dimension).
	/// </summary>
	public class SpriteFrame
	{
		internal Rectangle sourceRectangle;

		internal Vector2D offset;

		internal float inverseWidth;

		internal float inverseHeight;

		public SpriteFrame(Rectangle sourceRectangle, Vector2D offset, Size dimension)
		{
			this.sourceRectangle = sourceRectangle;
			this.offset = offset;
			Dimension = dimension;
			inverseWidth = dimension.Width != 0 ? 1f / dimension.Width : 0f;
			inverseHeight = dimension.Height != 0 ? 1f / dimension.Height : 0f;
		}

		public Rectangle SourceRectangle
		{
			get { return sourceRectangle; }
		}

		public Vector2D Offset
		{
			get { return offset; }
		}

		public Size Dimension { get; private set; }
	}
}
