namespace Evtero.Graphics
{
	/// <summary>
	/// One frame of a sprite sheet, drawn as a quad. With DimensionSource.Frame the quad takes the
	/// frame's own size; otherwise the size given to Draw.
	/// </summary>
	public class Sprite : Evtero.MVC.ISprite
	{
		public SpriteFrameSheet SpriteFrameSheet { get; set; }

		public int Frame { get; set; }

		public DimensionSource DimensionSource { get; set; }

		/// <summary>
		/// False when there is nothing to draw.
		/// </summary>
		public bool Draw(Vector2D position, Vector2D origin, float angle, Vector2D scale, Color color, Size size, SpriteBatchManager batch)
		{
			Matrix2D transform = Matrix2D.CreateRotation(angle);
			Matrix2D.Scale(ref transform, scale.X, scale.Y);
			return Draw(position, origin, transform, color, size, batch);
		}

		/// <summary>
		/// Drawn with the transform (rotation, skew and scale) given.
		/// </summary>
		public bool Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, Size size, SpriteBatchManager batch)
		{
			if (SpriteFrameSheet == null || Frame < 0 || Frame >= SpriteFrameSheet.frameCount)
			{
				return false;
			}
			SpriteFrame frame = SpriteFrameSheet.frameArray[Frame];
			Size dimension = DimensionSource == DimensionSource.Frame ? frame.Dimension : size;
			// The trimmed part of the frame is drawn where it sits inside the whole frame.
			float sx = frame.Dimension.Width != 0 ? dimension.Width * frame.inverseWidth : 0f;
			float sy = frame.Dimension.Height != 0 ? dimension.Height * frame.inverseHeight : 0f;
			RectangleF destination = new RectangleF(frame.offset.X * sx, frame.offset.Y * sy,
				frame.sourceRectangle.Width * sx, frame.sourceRectangle.Height * sy);
			destination.X += position.X;
			destination.Y += position.Y;
			batch.Draw(SpriteFrameSheet.texture, destination, frame.sourceRectangle, origin, transform, color);
			return true;
		}
	}
}
