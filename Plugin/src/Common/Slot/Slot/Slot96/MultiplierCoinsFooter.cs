/*
 * Turns the standard footer into a coins/multiplier display. The constructor relabels the lines
 * caption to "COINS:" and the bet caption to "MULTIPLIER:", and it blanks the inherited bet text.
 * After that, SetBet writes each bet value into the multiplier text field.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot96
{
    internal class MultiplierCoinsFooter : FooterWithoutLines
    {
        private readonly TextSceneObject _multiplierTxt;

        public MultiplierCoinsFooter(SceneObject footerSceneObject, bool autoSpinEnabled, bool maxBetEnabled, IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, maxBetEnabled, eventAggregator)
        {
            // Looked up once and kept, because SetBet writes to it on every bet change. It may be
            // null, which SetBet checks for.
            _multiplierTxt = Scene.BFSearch<TextSceneObject>("multiplier_text");
            var coinsTxt = Scene.BFSearch<TextSceneObject>("lines_name");
            var multiplierTxtName = Scene.BFSearch<TextSceneObject>("bet_name");
            coinsTxt.Text = "COINS:";
            multiplierTxtName.Text = "MULTIPLIER:";
            _textBet.Text = "";
        }

        public override void SetBet(long bet)
        {
            if (_multiplierTxt != null)
            {
                // Only the multiplier text is updated here. The inherited bet text stays blank as
                // the constructor left it.
                _multiplierTxt.Text = StringFormater.StringSeparatedByCommaFromNumber(bet);
            }
        }       
    }
}
