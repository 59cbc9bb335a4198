using System.Collections.Generic;

namespace ReelsEngine.ReelsSceneObjects
{
    /// <summary>
    /// Draws the icons the reel engine lists each frame.
    /// </summary>
    public interface IReelsIconsObject
    {
        List<IconsInfo> DrawableIcons { get; }

        /// <summary>
        /// The order the icons are drawn in; none keeps the listed order.
        /// </summary>
        IComparer<IconsInfo> IconDrawOrderComparer { get; set; }
    }
}
