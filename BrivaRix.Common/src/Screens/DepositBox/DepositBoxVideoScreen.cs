/*
 * Video popup that raises OnVideoEnded when the show_video state's enter action is done, when the
 * skip button is clicked, or on back navigation. The first two hooks exist only after Initialize
 * runs, and each extra call to Initialize adds them again, so the event can fire more than once.
 */
using System;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Evtero.Content;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.DepositBox
{
    public class DepositBoxVideoScreen : Popup<bool>
    {
        private Button _skipBtn;
        public event Action OnVideoEnded;

        public DepositBoxVideoScreen(IHierarchicContentManager commonContentManager = null)
            : base("DepositBoxVideo", "scene.object", commonContentManager)
        { }

        public void Initialize()
        {
            _skipBtn = _sceneObject.FindById<Button> (("SkipBtn"));
            _sceneObject.StateMachine.FindStateById (FastString.Make ("show_video")).EnterAction.Done += () => this.OnVideoEnded.SafeInvoke();
            _skipBtn.Clicked += () => this.OnVideoEnded.SafeInvoke ();
        }

        public override bool OnNavigateBack()
        {
            OnVideoEnded.SafeInvoke();

            return base.OnNavigateBack();
        }
    }
}
