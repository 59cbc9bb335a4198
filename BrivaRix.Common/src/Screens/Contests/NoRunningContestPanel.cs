/*
 * Builds the panel shown when no contest is running. It loads the scene, sends play-new-contest
 * button clicks to the event handler's OnPlayNewContest, hooks the button to the sound manager and
 * fills the scene's text lines.
 */
using Slots.Common;
using Slots.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Contests
{
    class NoRunningContestPanel : ContestPanelState
    {
        private readonly SceneObject _sceneObject;
        private Button _playNewContest;

        public override SceneObject SceneObject
        {
            get { return _sceneObject; }
        }

        public NoRunningContestPanel(IContentManager contentManager, IContestPanelEventHandler eventHandler) : base(eventHandler)
        {
            var sceneBuilder = new SceneBuilder(Static.Game, contentManager);
            var sceneResource = contentManager.Load<Evtero.SceneV2.Resource.SceneResource>("sceneContestComingSoon.object");
            _sceneObject = sceneBuilder.BuildSceneObject<SceneObject>(FastString.Make("root"), sceneResource);

            _playNewContest = _sceneObject.FindById<Button>((FastString) "PlayNewContestBtn");
            _playNewContest.Clicked += () =>
            {
                EventHandler.OnPlayNewContest();
            };

            // Each entry goes to the text object with id Line0, Line1 and so on, so the scene
            // needs one such object per entry. The entries after the second blank their lines.
            var lines = new[]
                        {
                                "NO RUNNING",
                                "CONTEST",
                                "",
                                "",
                                "",
                        };
            for (int i = 0; i < lines.Length; i++)
            {
                var textObject = _sceneObject.FindById<TextSceneObject>((FastString)("Line" + i));
                textObject.Text = lines[i];
            }

            _soundManager.Subscribe(_playNewContest);
        }
    }
}
