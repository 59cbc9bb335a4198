using Evtero.Scene;

using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;

namespace BrivaRix.Common.Screens.Lobby.Rooms
{
    /// <summary>
    /// Encapsulates a structure of the room scene.
    /// </summary>
    public struct RoomBuilder
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        public int Id;

        /// <summary>
        /// Type of room scene.
        /// </summary>
        public RoomType Type;

        /// <summary>
        /// Provider of unique room scene.
        /// </summary>
        public IRoomBuilder Builder;

        /// <summary>
        /// Name of the room this template describes.
        /// </summary>
        public RoomName Name;
    }

    /// <summary>
    /// Links a progress mask to the object that moves with it.
    /// </summary>
    internal struct ProgressItem
    {
        public MaskSceneObject progressBar;

        public SceneObject progressSleigh;
    }
}
