/*
 * Draws a list of icon scene objects inside this object, each at the position its entry gives,
 * after optionally sorting the list with IconDrawOrderComparer. An icon's own position is swapped
 * out only while it is drawn and then put back. This lets one scene object appear at several
 * listed places in the same frame.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Graphics;
using Evtero.Scene;

namespace ReelsEngine.ReelsSceneObjects
{
    /// <summary>
    /// Draws the listed icons, each at its own position inside this object, in the order of
    /// IconDrawOrderComparer when one is set.
    /// </summary>
    public class IconsSceneObject : SceneObject, IReelsIconsObject
    {
        private readonly List<IconsInfo> _drawableIcons = new List<IconsInfo>();

        public IconsSceneObject(Game game) : base(game)
        {
        }

        public List<IconsInfo> DrawableIcons
        {
            get { return _drawableIcons; }
        }

        public IComparer<IconsInfo> IconDrawOrderComparer { get; set; }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            if (IconDrawOrderComparer != null)
            {
                // The sort is done in place, so the list keeps this order after the frame.
                _drawableIcons.Sort(IconDrawOrderComparer);
            }
            foreach (var info in _drawableIcons)
            {
                if (info.Icon == null)
                {
                    continue;
                }
                var position = info.Icon.Model.Position;
                info.Icon.Model.Position = info.Position;
                // World parameters are recomputed against this object's model, so the listed
                // position is taken inside this object.
                info.Icon.Model.CalculateWorldParams(Model);
                info.Icon.Draw(time, manager);
                // Putting the position back leaves the shared icon as it was for its next entry or
                // any other use.
                info.Icon.Model.Position = position;
            }
            return _drawableIcons.Count > 0;
        }
    }
}
