/*
 * Builds a service popup that exposes app toggles and actions as events. These are a logging
 * toggle, a forced purchase-failure toggle, a test request, log sending and a time-speed
 * multiplier of 1, 2, 4 or 8. Closing it through Reset returns ServicePopupResult.ResetApp. The
 * four speed checkboxes act as one radio group through CheckBoxClick, and CurrentTimeMultiplicator
 * reads and writes that group. The log and purchase-failure checkboxes store their flags inverted:
 * Down means off. SetOptions and the click handlers both apply that inversion.
 */
using System.Linq;

using Evtero;
using System;
using Evtero.Scene;
using BrivaRix.Common.Screens.Popups;
using Evtero.Content;
using Evtero.SceneV2.Widgets;


namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource("Popups/sceneServicePopup.object", ScreenConstructor.SharedCM)]
    public class ServicePopup : Popup<ServicePopupResult>
    {
#region Generated Code
        protected CheckBox _paymentFailedCheckbox;
        protected SceneObject _placeForItem;
        protected CheckBox _logsCheckbox;
        protected TextSceneObject _str1Text;
        protected TextSceneObject _str0Text;
        protected TextSceneObject _titleText;
        protected Button _mainButton;
        protected Button _sendLogsBtn;
        protected Button _btn2;
        protected CheckBox _speedCheckbox3;
        protected CheckBox _speedCheckbox2;
        protected CheckBox _speedCheckbox1;
        protected CheckBox _speedCheckbox0;
        protected Button _closeBtn;
        protected TextSceneObject _mainButtonBtnName;
        protected TextSceneObject _sendLogsBtnBtnName;
        protected TextSceneObject _btn2BtnName;
        protected TextSceneObject _speedCheckbox3BtnName;
        protected TextSceneObject _speedCheckbox2BtnName;
        protected TextSceneObject _speedCheckbox1BtnName;
        protected TextSceneObject _speedCheckbox0BtnName;
#endregion

        /// <summary>
        /// Every event starts with a no-op handler, so it can be raised without a null check while
        /// no one has subscribed.
        /// </summary>
        public event Action<bool> ToggleLogs = _ => { };
        public event Action<bool> TogglePurchaseShouldFail = _ => { };
        public event Action SendTestEvent = () => { };
        public event Action SendLogs = () => { };

        public event Action<int> TimeMultiplicatorChanged = _ => { };

        /// <summary>
        /// Dispose sets each event to null, which drops all subscribers so the popup stops
        /// referencing the objects that listen to it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose (disposing);

            ToggleLogs = null;
            TogglePurchaseShouldFail = null;

            SendTestEvent = null;
            SendLogs = null;
            TimeMultiplicatorChanged = null;
        }

        /// <summary>
        /// The getter checks the boxes in the order 1, 2, 4, 8 and returns the first one that is
        /// down. If none is down, it returns 1.
        /// </summary>
        public int CurrentTimeMultiplicator
        {
            get
            {
                if (_speedCheckbox0.Down)
                {
                    return 1;
                }

                if (_speedCheckbox1.Down)
                {
                    return 2;
                }

                if (_speedCheckbox2.Down)
                {
                    return 4;
                }

                if (_speedCheckbox3.Down)
                {
                    return 8;
                }
                return 1;
            }
            set
            {
                // Sets only the matching box and does not clear the others or raise
                // TimeMultiplicatorChanged. Any value other than 2, 4 or 8 selects the 1X box, so
                // for example 3 becomes 1X.
                switch (value)
                {
                    case 1:
                        _speedCheckbox0.Down = true;
                        break;
                    case 2:
                        _speedCheckbox1.Down = true;
                        break;
                    case 4:
                        _speedCheckbox2.Down = true;
                        break;
                    case 8:
                        _speedCheckbox3.Down = true;
                        break;
                    default:
                        _speedCheckbox0.Down = true;
                        break;
                }
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            _mainButton.Clicked += ResetBtnOnClicked;

            _logsCheckbox.Clicked += LogCheckboxOnClicked;
            _paymentFailedCheckbox.Clicked += PurchaseFailedCheckboxClicked;

            _sendLogsBtn.Clicked += SendLogsClicked;

            _btn2.Clicked += Btn2OnClicked;

            // The checkbox labels are set in code here rather than taken from the scene file.
            _speedCheckbox0BtnName.Text = "1X >";
            _speedCheckbox1BtnName.Text = "2X >>";
            _speedCheckbox2BtnName.Text = "4X >>";
            _speedCheckbox3BtnName.Text = "8X >>";

            _speedCheckbox0.Clicked += () => CheckBoxClick(_speedCheckbox0, 1);
            _speedCheckbox1.Clicked += () => CheckBoxClick(_speedCheckbox1, 2);
            _speedCheckbox2.Clicked += () => CheckBoxClick(_speedCheckbox2, 4);
            _speedCheckbox3.Clicked += () => CheckBoxClick(_speedCheckbox3, 8);

            _btn2BtnName.Text = "Send test Request";
            _mainButtonBtnName.Text = "Reset";
            _sendLogsBtnBtnName.Text = "Send logs";
        }

        /// <summary>
        /// Makes the speed checkboxes behave as a radio group. If the clicked box ends up down, the
        /// other three are cleared and its speed is raised. If the click unchecked it, the 1X box
        /// is forced down and 1 is raised. So unchecking 4X lands on 1X, and unchecking 1X
        /// immediately re-checks it.
        /// </summary>
        private void CheckBoxClick(CheckBox sender, int speed)
        {
            var allCheckBoxes = new CheckBox[] {_speedCheckbox0, _speedCheckbox1, _speedCheckbox2, _speedCheckbox3};
            if (sender.Down)
            {
                foreach (var checkBox in allCheckBoxes.Where(x => x != sender))
                {
                    checkBox.Down = false;
                }
                TimeMultiplicatorChanged(speed);
            }
            else
            {
                _speedCheckbox0.Down = true;
                TimeMultiplicatorChanged(1);
            }
        }

        private void Btn2OnClicked()
        {
            SendTestEvent();
        }

        private void SendLogsClicked()
        {
            SendLogs();
        }

        private void LogCheckboxOnClicked()
        {
            // Down means logging is off, so the negated state is sent. An unchecked box sends
            // true.
            ToggleLogs(!_logsCheckbox.Down);
        }

        private void PurchaseFailedCheckboxClicked()
        {
            // The same inversion applies here: the failure flag is sent as true when the box is
            // not down.
            TogglePurchaseShouldFail(!_paymentFailedCheckbox.Down);
        }

        private void ResetBtnOnClicked()
        {
            DoClose(ServicePopupResult.ResetApp);
        }

        /// <summary>
        /// Writes the inverted flags, so showRunningLog true leaves the logs box up. This setter
        /// does not raise ToggleLogs or TogglePurchaseShouldFail.
        /// </summary>
        public void SetOptions(bool showRunningLog, bool confirmPurchaseShouldFail)
        {
            _logsCheckbox.Down = !showRunningLog;
            _paymentFailedCheckbox.Down = !confirmPurchaseShouldFail;
        }

#region Generated Code
        public ServicePopup(IContentManager contentManager)
            : base(contentManager, "sceneServicePopup.object")
        {
        }

        protected override void InitializeComponents()
        {
            _paymentFailedCheckbox = _sceneObject.FindById<CheckBox>("PaymentFailedCheckbox");
            _placeForItem = _sceneObject.FindById<SceneObject>("PlaceForItem");
            _logsCheckbox = _sceneObject.FindById<CheckBox>("LogsCheckbox");
            _str1Text = _sceneObject.FindById<TextSceneObject>("Str1Text");
            _str0Text = _sceneObject.FindById<TextSceneObject>("Str0Text");
            _titleText = _sceneObject.FindById<TextSceneObject>("TitleText");
            _mainButton = _sceneObject.FindById<Button>("MainButton");
            _sendLogsBtn = _sceneObject.FindById<Button>("SendLogsBtn");
            _btn2 = _sceneObject.FindById<Button>("Btn2");
            _speedCheckbox3 = _sceneObject.FindById<CheckBox>("SpeedCheckbox3");
            _speedCheckbox2 = _sceneObject.FindById<CheckBox>("SpeedCheckbox2");
            _speedCheckbox1 = _sceneObject.FindById<CheckBox>("SpeedCheckbox1");
            _speedCheckbox0 = _sceneObject.FindById<CheckBox>("SpeedCheckbox0");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");
            // Each BtnName label is searched under its own button, because every button contains a
            // child with the same id.
            _mainButtonBtnName = _mainButton.FindById<TextSceneObject>("BtnName");
            _sendLogsBtnBtnName = _sendLogsBtn.FindById<TextSceneObject>("BtnName");
            _btn2BtnName = _btn2.FindById<TextSceneObject>("BtnName");
            _speedCheckbox3BtnName = _speedCheckbox3.FindById<TextSceneObject>("BtnName");
            _speedCheckbox2BtnName = _speedCheckbox2.FindById<TextSceneObject>("BtnName");
            _speedCheckbox1BtnName = _speedCheckbox1.FindById<TextSceneObject>("BtnName");
            _speedCheckbox0BtnName = _speedCheckbox0.FindById<TextSceneObject>("BtnName");
            base.InitializeComponents();
        }
#endregion
    }
}
