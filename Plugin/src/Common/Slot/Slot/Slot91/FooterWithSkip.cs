/*
 * Footer for Slot91 whose spin button can be switched into a skip mode. ToSkip arms it, and the
 * next click sends an already handled SpinPressed and clears the mode, instead of asking for a
 * spin or a stop. The constructor gives the response wrapper to the Slot91 button view that
 * CreateAutoSpinButtonView builds.
 */
namespace Plugin.Common.Slot.Slot.Slot91
{
    using Footer;
    using Footer.SpinButtons;

    using Evtero.Events;
    using Evtero.Scene;
    using Evtero.SceneV2.Widgets;

    using Slots.Common;
    using static Plugin.Common.Slot.Events.FooterEvents;

    internal class FooterWithSkip : SpinStopFooter
    {
        /// <summary>
        /// Set only by ToSkip and cleared by ResetSkip or the next click; it changes what DoClick
        /// sends, not how the button looks.
        /// </summary>
        private bool _isSkipMode;

        public FooterWithSkip(
            SceneObject footerSceneObject,
            bool autoSpinEnabled,
            bool maxBetEnabled,
            ResponseWrapper responseWrapper,
            IEventAggregator eventAggregator)
        : base(footerSceneObject, autoSpinEnabled, maxBetEnabled, eventAggregator)
        {
            (_spinButtonView as Slot91AutoSpinButtonView).SetResponseWrapper(responseWrapper);
        }

        protected override SpinButtonView CreateAutoSpinButtonView(SceneObject sceneObject)
        {
            return new Slot91AutoSpinButtonView(SpinButtonViewHelper.FindSpinButton(sceneObject), _eventAggregator);
        }

        /// <summary>
        /// In skip mode one press is only sent as an already handled SpinPressed and leaves skip
        /// mode; neither a new spin nor a stop is requested.
        /// </summary>
        protected override void DoClick()
        {
            if (_isSkipMode)
            {
                _isSkipMode = false;
                _eventAggregator.SendMessageAsync(new SpinPressed { Handled = true});
                return;
            }

            // Outside skip mode, _isSpin picks between requesting a new spin and stopping the
            // current one.
            if (_isSpin)
            {
                _eventAggregator.SendMessageAsync<SpinPressed>();
            }
            else
            {
                _eventAggregator.SendMessageAsync<StopPressed>();
            }
        }

        public void ResetSkip()
        {
            _isSkipMode = false;
        }

        public void ToSkip()
        {
            _isSkipMode = true;
        }

        public void ToIdleSkip()
        {
            // ToIdleSkip and ToBusySkip only change the button view and leave _isSkipMode
            // unchanged.
            _spinButtonView.ToEnabledSkip();
        }

        public void ToBusySkip()
        {
            _spinButtonView.ToDisabledSkip();
        }
    }
}
