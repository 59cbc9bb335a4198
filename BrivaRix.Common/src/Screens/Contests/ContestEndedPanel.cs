/*
 * Builds the contest-ended panel from its scene resource, sends clicks on its play button to the
 * panel event handler as a play-new-contest event, and registers that button with the sound
 * manager.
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

    internal class ContestEndedPanel : ContestPanelState
    {
        /// <summary>
        /// Built once in the constructor and returned unchanged by the SceneObject override.
        /// </summary>
        private readonly SceneObject _sceneObject;

        public override SceneObject SceneObject
        {
            get { return _sceneObject; }
        }

        public ContestEndedPanel(IContentManager contentManager, IContestPanelEventHandler eventHandler)
            : base(eventHandler)
        {
            var sceneBuilder = new SceneBuilder(Static.Game, contentManager);
            
            // This panel differs from the coming-soon panel only by the resource it loads.
            var resource = contentManager.Load<SceneResource>(@"sceneContestEnded.object");

            _sceneObject = sceneBuilder.BuildSceneObject<SceneObject>(FastString.Make("root"), resource);


            // The resource must contain a button with this id; it is held only in a local, since
            // nothing else here uses it.
            var playNewContest = _sceneObject.FindById<Button>("PlayNewContestBtn");
            // Reports the same play-new-contest event as the coming-soon panel.
            playNewContest.Clicked += () => EventHandler.OnPlayNewContest();

            _soundManager.Subscribe(playNewContest);
        }
    }

}
