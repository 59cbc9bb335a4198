/*
 * Default graphics slot settings whose line model comes from the N-ways provider instead of the
 * default one.
 */
using Evtero.Scene;
using Evtero.Content;
using ReelsEngine.Lines;
using Plugin.Common.Slot.Common.LineModel;

namespace Plugin.Common.Slot
{
    internal class NWaysGraphicsSlotParams : DefaultGraphicsSlotParams
    {
        public override ILineModel CreateLineModel(SceneObject scene, IContentManager contentManager)
        {
            _lineModelProvider = new NWaysLineModelProvider();
            return _lineModelProvider.Create(scene, contentManager, ResourceConvention);
        }
    }
}
