using Evtero;
using Evtero.Scene;

namespace ReelsEngine.ReelsSceneObjects
{
    /// <summary>
    /// One icon to draw: its scene object, where, and its drawable id.
    /// </summary>
    public class IconsInfo
    {
        public SceneObject Icon { get; set; }

        public Vector2D Position { get; set; }

        public int Id { get; set; }
    }
}
