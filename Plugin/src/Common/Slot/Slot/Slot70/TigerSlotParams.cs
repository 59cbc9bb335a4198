/*
 * Supplies this slot's line model by storing a TigerLineModelProvider and building the model from
 * the scene, content manager and resource convention.
 */
using ReelsEngine.Lines;
using Evtero.Scene;
using Evtero.Content;

namespace Plugin.Common.Slot.Slot.Slot70
{
	class TigerSlotParams : NWaysGraphicsSlotParams
	{
		public override ILineModel CreateLineModel(SceneObject scene, IContentManager contentManager)
		{
			_lineModelProvider = new TigerLineModelProvider();
			return _lineModelProvider.Create(scene, contentManager, ResourceConvention);
		}
	}
}
