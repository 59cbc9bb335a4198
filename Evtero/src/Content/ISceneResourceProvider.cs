using Evtero.Scene.Resource;

namespace Evtero.Content
{
	/// <summary>
	/// Reads the scene of one stream.
	/// </summary>
	public interface ISceneResourceProvider
	{
		SceneResource GetSceneResource();
	}
}
