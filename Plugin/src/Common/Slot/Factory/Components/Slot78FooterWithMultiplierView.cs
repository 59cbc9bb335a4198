/*
 * Free-spins multiplier view that prefixes multipliers with x. It appends a count-down of the win
 * text to the base add-points animation and lets the footer halt its running action.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;

namespace Plugin.Common.Slot.Factory.Components
{
    public class Slot78FooterWithMultiplierView : FooterWithMultiplierView
    {
        protected override string MultiplierSymbol
        {
            get { return "x"; }
        }
        public Slot78FooterWithMultiplierView(SceneObject footerSceneObject)
            : base(footerSceneObject)
        {
        }

        protected override AbstractIntervalAction BuildAddPointsAction(long value)
        {
            // Interpolates from _win down to 0 over IncrementingDigitActionDuration, truncating to
            // long and showing comma-separated values; with _win 1500, the text passes 750 midway
            // and reaches 0 after the base action ends.
            var winTextAction = new InterpolateAction<long>().WithParameters(IncrementingDigitActionDuration, _win, 0, (x1, x2, amount) => (long)MathHelper.LinearInterpolation(x1, x2, amount));
            winTextAction.ValueChange += v =>
            {
                _winText.Text = StringFormater.StringSeparatedByCommaFromNumber(v);
            };
            return new SequenceAction(base.BuildAddPointsAction(value), winTextAction);
        }

        public void StopActionActivator()
        {
            if (_actionActivator != null && _actionActivator.Action != null)
            {
                _actionActivator.End();
                _actionActivator.Stop();
            }
        }
    }
}
