/*
 * Declares an icon with integer coordinates that draws itself relative to a scene object model.
 */
using Evtero.Graphics;
using Evtero.Scene;

namespace Plugin.VideoSlot
{
	public interface IDrawableIcon
	{
		int X { get; }

		int Y { get; }

		void Draw(SceneObjectModel relative, SpriteBatchManager spriteBatchManager);
	}
}
