using Evtero.SceneV2.Resource;

namespace Evtero.Content
{
	/// <summary>
	/// Reads a SceneV2 scene from one stream.
	/// </summary>
	public interface ISceneV2Provider
	{
		SceneResource GetSceneResource();
	}
}
