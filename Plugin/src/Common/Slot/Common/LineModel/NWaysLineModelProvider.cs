/*
 * Builds an NWaysLineModel from the convention's frame-line sheet and a colour map loaded from a
 * fixed path; no line sheet is loaded, so CreateModel gets null for lines and uses only the other
 * two sheets and the line width.
 */
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Common.LineModel
{
    internal class NWaysLineModelProvider : DefaultLineModelProvider
    {
        public override ILineModel Create(SceneObject scene, IContentManager contentManager, IResourceNameConvention resourceConvention)
        {
            _scene = scene;
            _resourceConvention = resourceConvention;
            var frameLines = contentManager.Load<PolylineSheet>(_resourceConvention.FrameLineFile);
            var colorMap = contentManager.Load<PolylineSheet>("slot/colorSheet.json");
            return CreateModel(null, frameLines, colorMap);
        }

        protected override ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet colorMap)
        {
            return new NWaysLineModel(symbolBounds, colorMap, LineWidth);
        }
    }
}
