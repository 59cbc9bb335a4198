/*
 * A popup whose OK button closes it with true. OkBtn_Up and OkBtn_Dis post named events straight
 * to that button's state machine.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
// ReSharper disable All

namespace BrivaRix.Common.Screens.Popups.SuperBonus
{
	[SceneResource("Popups/sceneDosPaymentProcess.object", ScreenConstructor.SharedCM)]
	public sealed class DosTransactionPopup : Popup<bool>
	{
        protected Button _okBtn;
        protected Button _closeBtn;
        protected TextSceneObject _btnName;

        /// <summary>
        /// The base initialization runs before the click handler is attached.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Only the OK button produces a result in this class; the close button is looked up
            // but gets no handler here.
            _okBtn.Clicked += ()
            =>
            {
                DoClose(true);
            };
        }

        public DosTransactionPopup(IContentManager contentManager) : base(contentManager, "sceneDosPaymentProcess.object") { }

        public void OkBtn_Up()
        {
            _okBtn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"up"));
        }

        public void OkBtn_Dis()
        {
            _okBtn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString)"dis"));
        }

        /// <summary>
        /// BtnName is searched inside the OK button, so that button must be found first.
        /// </summary>
        protected override void InitializeComponents()
        {
            _okBtn = _sceneObject.FindById<Button>((FastString)"OkBtn");
            _closeBtn = _sceneObject.FindById<Button>((FastString)"CloseBtn");
            _btnName = _okBtn.FindById<TextSceneObject>((FastString)"BtnName");
            base.InitializeComponents();
        }
	}
}
