/*
 * Keeps the long-icon enumerator and reel offset of its base settings but takes its line model
 * from the long N-ways provider, which is not given the expanded wilds.
 */
using Evtero.Scene;
using Evtero.Content;
using ReelsEngine.Lines;
using Plugin.Common.Slot.Common.LineModel;
namespace Plugin.Common.Slot
{
    internal class LongNWaysSlotParams : LongIconsSlotParams
    {
        public override ILineModel CreateLineModel(SceneObject scene, IContentManager contentManager)
        {
            _lineModelProvider = new LongNWaysLineModelProvider();
            return _lineModelProvider.Create(scene, contentManager, ResourceConvention);
        }
    }
}
