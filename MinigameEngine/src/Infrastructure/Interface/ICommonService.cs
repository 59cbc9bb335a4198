using Evtero;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Interface
{
	/// <summary>
	/// Placement helpers the host gives a mini-game for its round scenes.
	/// </summary>
	public interface ICommonService
	{
		void CenterSceneFullPosition(SceneObject roundScene, Game game);

		void CenterScene(SceneObject roundScene, Game game);

		void FixSlotCoordinateSystemPosition(SceneObject roundScene);
	}
}
