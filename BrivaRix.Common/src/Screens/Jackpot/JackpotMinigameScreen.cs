/*
 * Runs a jackpot prize wheel: InitializeWinInfo stores the win, sets the wheel's stopping angle
 * from the matching sector, and marks that sector's animation as a win. When the wheel's
 * "wheel_start" state begins, the main wheel and the lights wheel spin for that state's duration.
 * When the state finishes, the lights and every sector get their win or lose events. Finishing
 * "wheel_hide" shows the win popup, Collect hides it, and finishing "close_win_popup" raises
 * MinigameClosed. InitializeWinInfo must run before "wheel_start" begins, because the spin and the
 * popups read _winInfo and _targetAngle.
 */
using Evtero;
using Evtero.Scene;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using SceneObject = Evtero.Scene.SceneObject;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Managers.Jackpot;
using Evtero.Content;
using Evtero.Events;
using BrivaRix.Common.Utils;
using Evtero.SceneV2.Widgets;
using static Evtero.Tweeners;
using Button = Evtero.SceneV2.Widgets.Button;

namespace BrivaRix.Common.Screens.Jackpot
{
	[SceneResource(SCENE_FOLDER + "/" + SCENE_NAME, ScreenConstructor.SharedCM)]
    public partial class JackpotMinigameScreen : Screen, IDisposable
    {
        private const string SCENE_FOLDER = "Jackpot/JackpotMinigame";
        private const string SCENE_NAME = "scene.object";
        /// <summary>
        /// Ten full turns, added to the target angle, so the wheel spins visibly before it lands.
        /// </summary>
        private const float FREE_ROTATION = 3600f;

        private JackpotWinInfo _winInfo;
        private float _wheelRotateDuration;
        /// <summary>
        /// Stays 0 when the win label matches no sector, so the wheel then stops at 3600, a whole
        /// number of turns.
        /// </summary>
        private float _targetAngle;
        private Animator _mainWheelRotateAnimator = new Animator();
        private Animator _backWheelRotateAnimator = new Animator();
        /// <summary>
        /// Maps each sector key to the suffix of its wheel event. Every entry starts as "_lose",
        /// and only SetWinAnimType changes one to "_win".
        /// </summary>
        private Dictionary<string, string> _sectorNamesWithAnimType = new Dictionary<string, string>();
        private Dictionary<string, SceneObject> _sectors = new Dictionary<string, SceneObject>();
        
		public Action MinigameClosed;

        public JackpotMinigameScreen(IHierarchicContentManager contentManager) : base(SCENE_FOLDER, SCENE_NAME, contentManager)
        {
        }

        protected override void OnInitialized()
        {
            var wheelStart = _wheel.StateMachine.FindStateById(FastString.Make("wheel_start"));
            wheelStart.EnterAction.Beginning += () =>
            {
                StartRotateWheels();
            };

            wheelStart.EnterAction.Done += () =>
            {
                HighlightingWinSector();
            };

            // The spin reuses the enter action's length, so the rotation and the state's animation
            // end together.
            _wheelRotateDuration = wheelStart.EnterAction.Duration;

            var wheelHide = _wheel.StateMachine.FindStateById(FastString.Make("wheel_hide"));
            wheelHide.EnterAction.Done += () =>
            {
                ShowFinalPopup();
            };
            
            var closeWinPopup = _winPopup.StateMachine.FindStateById(FastString.Make("close_win_popup"));
            closeWinPopup.EnterAction.Done += () =>
            {
                MinigameClosed.SafeInvoke();
            };
            
            _collectBtn.Clicked += () =>
            {
                OnCollectBtnClicked();
            };
            
            // Keys are lowercase because win labels are lowercased before lookup, and each key
            // plus suffix must name a wheel event such as "major_lose".
            _sectorNamesWithAnimType.Add("ultimate", "_lose");
            _sectorNamesWithAnimType.Add("super", "_lose");
            _sectorNamesWithAnimType.Add("grand", "_lose");
            _sectorNamesWithAnimType.Add("major", "_lose");
            _sectorNamesWithAnimType.Add("minor", "_lose");
            _sectorNamesWithAnimType.Add("x25", "_lose");
            
            _sectors.Add("ultimate", _ultimate);
            _sectors.Add("super", _super);
            _sectors.Add("grand", _grand);
            _sectors.Add("major", _major);
            _sectors.Add("minor", _minor);
            _sectors.Add("x25", _x25);
        }


        public void InitializeWinInfo(JackpotWinInfo winInfo)
        {
            _winInfo = winInfo;
            SetAngleForWinSector();
            // Lowercasing lets a label like "Major" match the key "major".
            SetWinAnimType(_winInfo.WinLable.ToLower());
        }
        
        private void ShowFinalPopup()
        {
            _jackpotAmount.Text = _winInfo.WinAmount.ToCommaSeparatedString();
            _winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
            // For the label "Grand" this posts "grand_show", after the generic "show".
            _winPopup.StateMachine.PostEvent(new ParamEvent<FastString>(_winInfo.WinLable.ToLower() + "_show"));
        }

        private void OnCollectBtnClicked()
        {
            _winPopup.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
            _winPopup.StateMachine.PostEvent(new ParamEvent<FastString>(_winInfo.WinLable.ToLower() + "_hide"));
        }
        
        private void HighlightingWinSector()
        {
            _lightsWheel.StateMachine.PostEvent(new ParamEvent<FastString>(_winInfo.WinLable.ToLower()));
            
            // Posts one event per sector. With the label "minor", that is "minor_win" plus five
            // "_lose" events.
            foreach (var kvp in _sectorNamesWithAnimType)
            {
                _wheel.StateMachine.PostEvent(new ParamEvent<FastString>(kvp.Key + kvp.Value));
            }
        }

        private void SetAngleForWinSector()
        {
            if (_sectors.ContainsKey(_winInfo.WinLable.ToLower()))
            {
                // Turning the wheel by 360 minus the sector's own angle brings that sector to
                // angle zero. A sector at 90 gives 270, so the main wheel ends at 3870.
                _targetAngle = 360 - _sectors[_winInfo.WinLable.ToLower()].Model.Angle;
            }
        }
        
        private void SetWinAnimType(string jackpotName)
        {
            if (_sectorNamesWithAnimType.ContainsKey(jackpotName))
            {
                _sectorNamesWithAnimType[jackpotName] = "_win";
            }
        }
        
        private void StartRotateWheels()
        {
            // Neither call awaits the other, so both wheels start in the same frame and spin
            // together.
            StartRotateMainWheel();
            StartRotateBackWheel();
        }

        private async void StartRotateBackWheel()
        {
            await _backWheelRotateAnimator.CustomInterpolationAsync(_wheelRotateDuration, _lightsWheel.Model.Angle, FREE_ROTATION, x =>
            {
                // The angle is negated, so the lights wheel turns opposite to the main wheel.
                _lightsWheel.Model.Angle = -x;
            }, MathHelper.LinearInterpolation, Cubic.EaseInOut);
        }
        
        private async void StartRotateMainWheel()
        {
            // Eases in and out from the current angle to FREE_ROTATION plus _targetAngle, landing
            // on the winning sector.
            await _mainWheelRotateAnimator.CustomInterpolationAsync(_wheelRotateDuration, _wheel.Model.Angle, FREE_ROTATION + _targetAngle, x =>
            {
                _wheel.Model.Angle = x;
            }, MathHelper.LinearInterpolation, Cubic.EaseInOut);
        }

        public override bool OnNavigateBack()
        {
            return true;
        }
        
        protected override void Dispose(bool disposing) 
        {
            base.Dispose(disposing);
            _mainWheelRotateAnimator = null;
            _backWheelRotateAnimator = null;
        }
    }
}
