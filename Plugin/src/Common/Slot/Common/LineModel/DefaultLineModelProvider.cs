/*
 * Loads the line, frame-line and reel-bound polyline sheets named by the resource convention and
 * builds a DefaultLineModel from them, with a line width read from the scene. Create stores the
 * scene and convention first because LineWidth, evaluated inside CreateModel, needs both;
 * subclasses override CreateModel or the width name to change what is built.
 */
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Common.LineModel
{
    internal class DefaultLineModelProvider : ILineModelProvider
    {
        protected SceneObject _scene;
        protected IResourceNameConvention _resourceConvention;

        public virtual ILineModel Create(SceneObject scene, IContentManager contentManager, IResourceNameConvention resourceConvention)
        {
            _scene = scene;
            _resourceConvention = resourceConvention;
            var lines = contentManager.Load<PolylineSheet>(resourceConvention.LineFile);
            var frameLines = contentManager.Load<PolylineSheet>(resourceConvention.FrameLineFile);
            var reelBounds = contentManager.Load<PolylineSheet>(resourceConvention.ReelBoundFileName);
            return CreateModel(lines, frameLines, reelBounds);
        }

        protected int LineWidth
        {
            get
            {
                var linesWidth = _scene.FindById<SceneObject>(GetLinesWidthName);
                // Falls back to 8 when no object has that id or its width is 0; an object 5 wide
                // gives 5.
                var width = 8;
                if (linesWidth != null && linesWidth.Model.Size.Width != 0)
                {
                    width = linesWidth.Model.Size.Width;
                }
                return width;
            }
        }

        protected virtual string GetLinesWidthName
        {
            get { return _resourceConvention.LinesWidthName; }
        }

        protected virtual ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet reelBounds)
        {
            return new DefaultLineModel(lines, symbolBounds,reelBounds, LineWidth);
        }
    }
}
