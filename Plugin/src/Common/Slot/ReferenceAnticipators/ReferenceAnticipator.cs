using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot.ReferenceAnticipators
{
    /// <summary>
    /// One placement of a shared anticipator: the prototype to draw, where, and for which reel.
    /// </summary>
    internal class ReferenceAnticipator
    {
        public SceneObject Anticipator { get; set; }

        public Vector2D Position { get; set; }

        public int Reel { get; set; }
    }
}
