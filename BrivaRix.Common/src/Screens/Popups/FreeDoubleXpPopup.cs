/*
 * Shows the double-XP offer and closes with Unit.Nothing when the start-spinning button is
 * clicked. The line1 and line2 texts, as written in the scene, serve as composite format strings.
 * OnInitialized saves them, and Initialize fills them with the minutes, the extra experience and
 * the target level, so Initialize must come after OnInitialized. Initialize also posts either a
 * status state or "hide_trs" to the TRLabel state machine. The TRLabel_* methods each post one
 * fixed event name.
 */
using Evtero;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Utils;
using Slots.Common.Utils;
namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource("Popups/sceneDoubleXp5MinutesFree.object", ScreenConstructor.SharedCM)]
    public class FreeDoubleXpPopup : Popup<Unit>
    {
        protected Evtero.Scene.SceneObject _tRLabel;
        protected Evtero.Scene.TextSceneObject _line3;
        protected Evtero.Scene.TextSceneObject _line1_2;
        protected Evtero.Scene.TextSceneObject _line0;
        protected Evtero.Scene.TextSceneObject _titleText0;
        protected Evtero.SceneV2.Widgets.Button _startSpinningBtn;
        protected Evtero.SceneV2.Widgets.Button _closeBtn;
        protected Evtero.Scene.TextSceneObject _statusText;
        protected Evtero.Scene.TextSceneObject _line2;
        protected Evtero.Scene.TextSceneObject _line1;
        protected Evtero.Scene.TextSceneObject _btnName;
        /// <summary>
        /// The templates are kept apart from the text objects because Initialize overwrites
        /// _line1.Text and _line2.Text. Each later call still formats from the original scene text.
        /// </summary>
        string _line1FormatString;
        string _line2FormatString;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The button caption comes from code, not from the scene.
            _btnName.Text = "START SPINNING";
            _startSpinningBtn.Clicked += () => DoClose(Unit.Nothing);

            // This is captured before any Initialize call replaces the text. line1 uses
            // placeholder {0}, and line2 uses {0} and {1}.
            _line1FormatString = _line1.Text;
            _line2FormatString = _line2.Text;

        }

        public void Initialize(int minutes, double moreExperience, int toLevel, BrivaRix.Common.Managers.TotalRewardSocial.TrsStatusType? statusType = null)
        {
            // With a template containing {0} and minutes 5, {0} becomes "5". A template needing
            // more arguments than given makes string.Format throw FormatException.
            _line1.Text = string.Format(_line1FormatString, minutes);
            // The experience amount is comma-formatted before insertion, while toLevel is inserted
            // with default int formatting.
            _line2.Text = string.Format(_line2FormatString, moreExperience.ToCommaSeparatedString(), toLevel);
            // A null statusType posts "hide_trs". Otherwise the converter maps the value to a
            // state name, which must exist in the label's state machine.
            _tRLabel.PostStateMachineEvent(statusType == null ? "hide_trs" : TotalRewardSocial.TrsStatusToStateConverter.ToStateString(statusType.Value) );
        }


        public FreeDoubleXpPopup(Evtero.Content.IContentManager contentManager)
        : base(contentManager, "sceneDoubleXp5MinutesFree.object")
        { }

        /// <summary>
        /// These helpers skip Initialize and post straight to the label's state machine, so each
        /// event name must match a state in the scene.
        /// </summary>
        public void TRLabel_HideTrs()
        {
            _tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("hide_trs"));
        }
        public void TRLabel_Platinum()
        {
            _tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("platinum"));
        }
        public void TRLabel_Diamond()
        {
            _tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("diamond"));
        }
        public void TRLabel_Gold()
        {
            _tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("gold"));
        }
        public void TRLabel_BlackDiamond()
        {
            _tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("black_diamond"));
        }
        public void TRLabel_RoyalDiamond()
        {
            _tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("royal_diamond"));
        }
        public void TRLabel_Silver()
        {
            _tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("silver"));
        }
        public void TRLabel_Bronze()
        {
            _tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("bronze"));
        }
        public void TRLabel_Default()
        {
            _tRLabel.StateMachine.PostEvent(new Evtero.Events.ParamEvent<Evtero.FastString>("default"));
        }

        protected override void InitializeComponents()
        {
            _tRLabel = _sceneObject.FindById<Evtero.Scene.SceneObject>((Evtero.FastString)("TRLabel"));
            _line3 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("line3"));
            _line1_2 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("line1_2"));
            _line0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("line0"));
            _titleText0 = _sceneObject.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("TitleText0"));
            _startSpinningBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>((Evtero.FastString)("StartSpinningBtn"));
            _closeBtn = _sceneObject.FindById<Evtero.SceneV2.Widgets.Button>((Evtero.FastString)("CloseBtn"));
            // StatusText, line2 and line1 are searched under TRLabel, so these fields are the
            // label's children and not scene-wide objects with the same id.
            _statusText = _tRLabel.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("StatusText"));
            _line2 = _tRLabel.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("line2"));
            _line1 = _tRLabel.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("line1"));
            // BtnName is searched inside the start-spinning button, making it that button's
            // caption.
            _btnName = _startSpinningBtn.FindById<Evtero.Scene.TextSceneObject>((Evtero.FastString)("BtnName"));
            base.InitializeComponents();
        }
    }
}
