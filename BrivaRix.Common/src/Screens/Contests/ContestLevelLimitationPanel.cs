/*
 * Reuses the coming-soon scene as a notice that contests open from a certain player level. The
 * play button is hidden, and Init writes the notice text into the Line0 to Line4 labels.
 */
namespace BrivaRix.Common.Screens.Contests
{
    using System.Collections.Generic;

    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.SceneV2;
    using Evtero.SceneV2.Resource;
    using Evtero.SceneV2.Widgets;

    using Slots.Common.Lobby.Model.Contests.Response;

    internal class ContestLevelLimitationPanel : ContestPanelState
    {
        private readonly SceneObject _sceneObject;

        public override SceneObject SceneObject
        {
            get { return _sceneObject; }
        }

        public ContestLevelLimitationPanel(IContentManager contentManager, IContestPanelEventHandler eventHandler)
            : base(eventHandler)
        {
            var sceneBuilder = new SceneBuilder(Static.Game, contentManager);
            
            var resource = contentManager.Load<SceneResource>(@"sceneContestComingSoon.object");

            _sceneObject = sceneBuilder.BuildSceneObject<SceneObject>(FastString.Make("root"), resource);

            var playNewContest = _sceneObject.FindById<Button>("PlayNewContestBtn");
            playNewContest.Hidden = true; //button to play is hidden

            _soundManager.Subscribe(playNewContest);
        }

        public override void Init(ContestUserListDto info)
        {
            // Without contest settings, the labels keep their previous text and base.Init is not
            // called.
            if (ContestsSettings == null)
            {
                return;
            }

            // One entry per label from Line0 to Line4, and the empty last entry blanks Line4. With
            // contestsAvailableFromLevel set to 10, Line3 reads LEVEL 10.
            var messageLines = new List<string>
                              {
                                  "ENTER",
                                  "CONTEST",
                                  "FROM",
                                  "LEVEL " + ContestsSettings.contestsAvailableFromLevel,
                                  "",
                              };

            for (int i = 0; i < messageLines.Count; i++)
            {
                _sceneObject.FindById<TextSceneObject>("Line" + i).Text = messageLines[i];
            }

            base.Init(info);
        }
    }

}
