using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Interface
{
	/// <summary>
	/// Builds round scenes from scene files and releases them.
	/// </summary>
	public interface IResourceManager
	{
		SceneObject LoadScene(string sceneFile, string key = "root");

		void Clear(SceneObject scene);
	}
}
