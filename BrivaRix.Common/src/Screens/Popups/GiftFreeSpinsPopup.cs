/*
 * Shows how many free spins were sent, in one of two scene states, and closes on either the start
 * button or the close button. InitializeComponents resolves the scene nodes, OnInitialized then
 * wires the start button, and Init, called afterwards, picks the state and writes the count.
 * StartBtn_Up and StartBtn_Dis only post events to the button's state machine.
 */
using Evtero;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.Events;

namespace BrivaRix.Common.Screens.Popups
{
    /// <summary>
    /// The start button closes through the same path as the close button, giving Unit.
    /// </summary>
    [SceneResource("Popups/sceneFreeSpinsSent.object", ScreenConstructor.SharedCM)]
    public class GiftFreeSpinsPopup : Popup<Unit> 
    {
        protected Evtero.Scene.SceneObject _ikNode_1;
        protected Evtero.Scene.TextSceneObject _freeSpins;
        protected Evtero.Scene.TextSceneObject _titleText;
        protected Evtero.Scene.TextSceneObject _line;
        protected Evtero.SceneV2.Widgets.Button _startBtn;
        protected Evtero.Scene.TextSceneObject _btnName;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Subscribed here once rather than in Init, so repeated Init calls do not stack close
            // handlers.
            _startBtn.Clicked += OnClosePopupCliked;
        }

        public void Init(long countFreeSpins, bool IsPlayedNowGiftsFreeSpins)
        {
            // Chooses the scene state "freeSpinsGift" or "freeSpins" by flag before the count is
            // written.
            _sceneObject.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>(IsPlayedNowGiftsFreeSpins ? "freeSpinsGift" : "freeSpins"));

            // Written with plain ToString, without the comma grouping the other popups use, so
            // 1500 shows as "1500".
            _freeSpins.Text = countFreeSpins.ToString();
        }

        public GiftFreeSpinsPopup(Evtero.Content.IContentManager contentManager)
            : base(contentManager, "sceneFreeSpinsSent.object")
        { }

        public void StartBtn_Up()
        {
            // Posts "up" to the start button's own state machine; StartBtn_Dis posts "dis" the
            // same way, and neither changes the Clicked subscription.
            _startBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("up"));
        }
        public void StartBtn_Dis()
        {
            _startBtn.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("dis"));
        }
        protected override void InitializeComponents()
        {
            // All other lookups go through _ikNode_1, so a missing ikNode_1 makes them throw.
            _ikNode_1 = _sceneObject.FindById<Evtero.Scene.SceneObject>((Evtero.FastString)("ikNode_1"));
            _freeSpins = _ikNode_1.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("freeSpins"));
            _titleText = _ikNode_1.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("TitleText"));
            _line = _ikNode_1.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("line"));
            _startBtn = _ikNode_1.FindById<Evtero.SceneV2.Widgets.Button>((Evtero.FastString)("StartBtn"));
            // Looked up under the start button, not ikNode_1, so this lookup needs StartBtn to be
            // found.
            _btnName = _startBtn.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("BtnName"));
            base.InitializeComponents();
        }
    }
}
