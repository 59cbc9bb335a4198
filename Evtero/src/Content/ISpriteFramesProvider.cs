using Evtero.Graphics;

namespace Evtero.Content
{
	/// <summary>
	/// Reads the frames of a sprite sheet, and the name of its texture.
	/// </summary>
	public interface ISpriteFramesProvider
	{
		string TextureName { get; }

		SpriteFrame[] GetSpriteFrames();
	}
}
