/*
 * Builds the panel shown before a new contest starts from the sceneContestComingSoon scene
 * resource, and passes a press of its PlayNewContestBtn button to the event handler the base class
 * holds.
 */
namespace BrivaRix.Common.Screens.Contests
{
    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.SceneV2;
    using Evtero.SceneV2.Resource;
    using Evtero.SceneV2.Widgets;

    using Slots.Common.Lobby.Model.Contests.Response;

    internal class ContestComingPanel : ContestPanelState
    {
        private readonly SceneObject _sceneObject;
        private Button _playNewContest;

        public override SceneObject SceneObject
        {
            get { return _sceneObject; }
        }

        public ContestComingPanel(IContentManager contentManager, IContestPanelEventHandler eventHandler)
            : base(eventHandler)
        {
            var sceneBuilder = new SceneBuilder(Static.Game, contentManager);
            
            var resource = contentManager.Load<SceneResource>(@"sceneContestComingSoon.object");

            _sceneObject = sceneBuilder.BuildSceneObject<SceneObject>(FastString.Make("root"), resource);

            _playNewContest = _sceneObject.FindById<Button>("PlayNewContestBtn");
            // The lambda reads EventHandler when the click happens, so it calls whichever handler
            // the base class holds at that time.
            _playNewContest.Clicked += () => EventHandler.OnPlayNewContest();

            // The sound manager inherited from the base class is registered on the same button.
            _soundManager.Subscribe(_playNewContest);
        }
    }

}
