using Evtero;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using static Slots.Common.Events.DepositBoxEvents;

namespace BrivaRix.Common.Screens.DepositBox
{
    /// <summary>
    /// Wrapper for work with deposit box widget. From her you can push logic into
    /// </summary>
    public class DepositBoxWidget
    {
        private readonly IEventAggregator _eventAggregator;
        private SceneObject _depositBoxSceneObject;
        private Button _depositBoxButton;
        public DepositBoxWidget (IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Initialize deposit box with main scene object
        /// It fill private variables
        /// </summary>
        public virtual void Initialize(SceneObject depositBoxSceneObject)
        {
            // A null object leaves the widget uninitialized; every later state change then does
            // nothing.
            if (depositBoxSceneObject == null)
            {
                return;
            }

            _depositBoxSceneObject = depositBoxSceneObject;
            _depositBoxButton = _depositBoxSceneObject.FindById<Button>("DepositBoxBtn");

            // The button is optional; without it the widget still animates but never reports taps.
            if (_depositBoxButton != null)
            {
                // Calling Initialize again adds another handler, so one tap would send several
                // messages.
                _depositBoxButton.Clicked += () => _eventAggregator.SendMessage<OnDepositBoxWidgetClickEvent>(new OnDepositBoxWidgetClickEvent(), null);
            }
        }

        /// <summary>
        /// Run cycle animation for deposit box
        /// </summary>
        public void Cycle ()
        {
            ChangeState (FastString.Make ("show_cycle"));
        }

        /// <summary>
        /// Hide deposit box
        /// </summary>
        public void Hide ()
        {
            ChangeState (FastString.Make ("hide"));
        }

        /// <summary>
        /// Change state to maxed out
        /// </summary>
        public void MaxedOut()
        {
            ChangeState(FastString.Make("show_maxed_out"));
        }

        /// <summary>
        /// Show without animation
        /// </summary>
        public void NoAnimation ()
        {
            ChangeState(FastString.Make("show_static"));
        }

        /// <summary>
        /// Plays the fly animation state.
        /// </summary>
        public void Fly()
        {
            ChangeState(FastString.Make("show_fly"));
        }

        /// <summary>
        /// Post change state event to scene object
        /// </summary>
        private void ChangeState (FastString stateName)
        {
            // Guards calls made before Initialize or after it got null.
            if (_depositBoxSceneObject != null)
            {
                _depositBoxSceneObject.StateMachine.PostEvent (new ParamEvent<FastString>(stateName));
            }
        }
    }
}
