using Evtero.Graphics;

namespace Evtero.MVC
{
    /// <summary>
    /// A frame of a sprite sheet, as scroll bars take their looks.
    /// </summary>
    public interface ISprite
    {
        SpriteFrameSheet SpriteFrameSheet { get; }

        int Frame { get; }
    }
}
