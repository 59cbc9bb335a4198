/*
 * Exposes the static Utils scene-positioning helpers through ICommonService by forwarding each
 * call unchanged. It also reports a fixed footer draw order of 1000.
 */
using Evtero;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Interface;

namespace Plugin.Common.Minigame
{
    public class UtilsService: ICommonService
    {
        public void CenterSceneFullPosition(SceneObject roundScene, Game game)
        {
            Utils.CenterSceneFullPosition(roundScene, game);
        }

        public void CenterScene(SceneObject roundScene, Game game)
        {
            Utils.CenterScene(roundScene, game);
        }

        public void FixSlotCoordinateSystemPosition(SceneObject roundScene)
        {
            Utils.FixSlotCoordinateSystemPosition(roundScene);
        }

        public int FooterDrawOrder
        {
            get { return 1000; }
        }
    }
}
