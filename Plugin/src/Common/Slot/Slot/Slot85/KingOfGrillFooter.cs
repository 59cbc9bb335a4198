/*
 * Footer for the Slot85 game. It moves the win text's anchor to the text's centre, can shift the
 * free-spin border left, and on idle stop enables the spin button while disabling the other
 * controls.
 */
using Evtero;
using Evtero.Scene;
using Slots.Common;
using Plugin.Common.Slot;

namespace Plugin.Common.Slot.Slot.Slot85
{
    class KingOfGrillFooter : FooterWithoutLines
    {
        public KingOfGrillFooter(SceneObject footerSceneObject, bool autoSpinEnabled, bool isMaxBetEnabled, IEventAggregator eventAggregator) : base(footerSceneObject, autoSpinEnabled, isMaxBetEnabled, eventAggregator)
        {
            // Position and Origin move by the same half-size offset, so a 200x40 text gets (100,
            // 20) added to both.
            var offsetVector = new Vector2D(_textWin.Model.Size.Width*.5f, _textWin.Model.Size.Height*.5f);
            _textWin.Model.Position += offsetVector;
            _textWin.Model.Origin += offsetVector;
        }

        public TextSceneObject TotalWinCenter { get { return _textWin; } }

        public void OffSetFsBorder()
        {
            // Each call shifts the border by another half width, so two calls move it a full
            // width.
            _borderIndicator.Model.Position -= new Vector2D(_borderIndicator.Model.Size.Width * 0.5f, 0);
        }

        public override void ToIdleStop()
        {
            _isSpin = false;
            _spinButtonView.ToEnabledStop();

            foreach (var control in _controls)
            {
                Utils.EnableControl(control, false);
            }
        }
    }
}
