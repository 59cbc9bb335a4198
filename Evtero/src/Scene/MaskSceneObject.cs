using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene
{
    /// <summary>
    /// Shows its children only inside the mask: MaskModel, placed in the object's own space
    /// (a progress bar grows by scaling it). Children wholly outside the mask are not drawn.
    /// </summary>
    public class MaskSceneObject : CullingSceneObject
    {
        private readonly SceneObjectModel _maskModel = new SceneObjectModel();

        public MaskSceneObject(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
            _maskModel.Parent = Model;
        }

        public SceneObjectModel MaskModel
        {
            get
            {
                // The object's model may have been replaced.
                _maskModel.Parent = Model;
                return _maskModel;
            }
        }

        protected override RectangleF CullingBox()
        {
            return WorldBox(MaskModel);
        }
    }
}
