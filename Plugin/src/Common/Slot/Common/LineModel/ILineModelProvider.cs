/*
 * Builds a line model from a scene, a content manager and a resource naming convention.
 */
using ReelsEngine.Lines;
using Evtero.Content;
using Evtero.Scene;

namespace Plugin.Common.Slot.Common.LineModel
{
	public interface ILineModelProvider
	{
		ILineModel Create(SceneObject scene, IContentManager contentManager, IResourceNameConvention resourceConvention);
	}
}
