/*
 * A popup whose try-again button closes it with true. TryAgainBtn_Up and TryAgainBtn_Dis post
 * named events straight to that button's state machine.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
// ReSharper disable All

namespace BrivaRix.Common.Screens.Popups.SuperBonus
{
	[SceneResource("Popups/sceneDosUnsuccessful.object", ScreenConstructor.SharedCM)]
	public sealed class DosTryAgainPopup : Popup<bool>
	{
        protected Button _tryAgainBtn;
        protected Button _closeBtn;
        protected TextSceneObject _btnName;

        /// <summary>
        /// The base initialization runs before the click handler is attached.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Only the try-again button produces a result in this class; the close button is
            // looked up but gets no handler here.
            _tryAgainBtn.Clicked += ()
            =>
            {
                DoClose(true);
            };
        }

        public DosTryAgainPopup(IContentManager contentManager) : base(contentManager, "sceneDosUnsuccessful.object") { }

        public void TryAgainBtn_Up()
        {
            _tryAgainBtn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"up"));
        }

        public void TryAgainBtn_Dis()
        {
            _tryAgainBtn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"dis"));
        }

        /// <summary>
        /// BtnName is searched inside the try-again button, so that button must be found first.
        /// </summary>
        protected override void InitializeComponents()
        {
            _tryAgainBtn = _sceneObject.FindById<Button>((FastString)"TryAgainBtn");
            _closeBtn = _sceneObject.FindById<Button>((FastString)"CloseBtn");
            _btnName = _tryAgainBtn.FindById<TextSceneObject>((FastString)"BtnName");
            base.InitializeComponents();
        }
	}
}
