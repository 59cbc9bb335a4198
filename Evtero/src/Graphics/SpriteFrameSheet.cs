using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// The frames of one texture. A sheet made by Create owns its texture and disposes it; a sheet
	/// given a texture leaves it to whoever loaded it.
	/// </summary>
	public class SpriteFrameSheet : IDisposable
	{
		internal Texture2D texture;

		internal SpriteFrame[] frameArray;

		internal int frameCount;

		internal double inverseFrameCount;

		private bool _ownsTexture;

		public SpriteFrameSheet(Texture2D texture, SpriteFrame[] frames)
		{
			this.texture = texture;
			frameArray = frames ?? new SpriteFrame[0];
			frameCount = frameArray.Length;
			inverseFrameCount = frameCount > 0 ? 1.0 / frameCount : 0.0;
		}

		/// <summary>
		/// A sheet of one frame covering the whole texture.
		/// </summary>
		public static SpriteFrameSheet Create(Texture2D texture)
		{
			SpriteFrame frame = new SpriteFrame(new Rectangle(0, 0, texture.Width, texture.Height), Vector2D.Zero, new Size(texture.Width, texture.Height));
			return new SpriteFrameSheet(texture, new[] { frame }) { _ownsTexture = true };
		}

		public Texture2D Texture
		{
			get { return texture; }
		}

		public SpriteFrame this[int index]
		{
			get { return frameArray[index]; }
		}

		public SpriteFrame[] GetFrames()
		{
			return frameArray;
		}

		public void Dispose()
		{
			if (_ownsTexture && texture != null)
			{
				texture.Dispose();
			}
		}
	}
}
