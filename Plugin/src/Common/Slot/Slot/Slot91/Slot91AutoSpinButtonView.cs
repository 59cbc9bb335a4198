/*
 * Auto-spin button view whose disabled-spin request either disables the button or switches it to
 * the enabled stop state. A bonus spin also forces the disabled state, and that flag is read from
 * the wrapper given to SetResponseWrapper.
 */
namespace Plugin.Common.Slot.Slot.Slot91
{
    using Evtero;
    using Evtero.Events;
    using Evtero.Input;
    using Evtero.SceneV2.Widgets;

    using Footer.SpinButtons;

    using Slots.Common;

    internal class Slot91AutoSpinButtonView : AutoSpinButtonView
    {
        private ResponseWrapper _responseWrapper;

        public Slot91AutoSpinButtonView(Button button, IEventAggregator eventAggregator) : base(button, eventAggregator)
        {
        }

        public void SetResponseWrapper(ResponseWrapper responseWrapper)
        {
            _responseWrapper = responseWrapper;
        }

        public override void ToDisabledSpin()
        {
            // If there is no wrapper, or no spin result, the spin counts as not bonus.
            var isBonus = _responseWrapper != null && _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult.bonus : false; // добавил не бонустную часть чтоб решить проблему неигравшихся каунтеров
            // Disabled when not in auto-spin, when in free spins, or on a bonus spin. Any other
            // case is a plain auto-spin and goes to the enabled stop state.
            if ((!_isInAutoSpin || _isInFreeSpin) || isBonus)
            {
                // Any touch in progress is cancelled before the button becomes untouchable, and
                // then the disabled-spin state event is posted.
                _button.SendEvent(new CancelTouchEvent(null));
                _button.IsTouchable = false;
                _button.StateMachine.PostEvent(new ParamEvent<FastString>(StateIds.DiabledSpin));
                return;
            }
            ToEnabledStop();
        }
    }
}
