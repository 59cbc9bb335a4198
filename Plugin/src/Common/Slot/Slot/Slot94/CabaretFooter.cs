/*
 * Footer for this slot; switching to skip marks the spin as over, shows the spin button as an
 * enabled skip, and keeps the max lines control enabled.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot94
{
    internal class CabaretFooter : SpinStopFooter
    {
        #region Constructor

        public CabaretFooter(SceneObject footerSceneObject, bool autoSpinEnabled, bool maxBetEnabled, IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, maxBetEnabled, eventAggregator)
        {
        }
        #endregion

        #region Overriden members

        public override void ToSkip()
        {
            _isSpin = false;
            _spinButtonView.ToEnabledSkip();
            _maxLinesView.Enable(true);
        }
        #endregion
    }
}
