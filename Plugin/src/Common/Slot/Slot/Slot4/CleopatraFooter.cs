/*
 * Spin-stop footer that also drives a row of line-selection buttons. Buttons are kept in
 * registration order. UpdateLineButtons sets each button's state by comparing its position with
 * the selected and available line counts.
 */
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.Footer;
using Slots.Common;
using Button = Evtero.SceneV2.Widgets.Button;

namespace Plugin.Common.Slot.Slot.Slot4
{
    internal class CleopatraFooter : SpinStopFooter
    {
        private List<Button> _lineButtons = new List<Button>();

        public CleopatraFooter(
            SceneObject footerSceneObject, 
            bool autoSpinEnabled, 
            bool isMaxBetEnabled, 
            IEventAggregator eventAggregator) : base(footerSceneObject, autoSpinEnabled, isMaxBetEnabled, eventAggregator)
        {
        }

        public void RegisterLineButton(Button lineBtn)
        {
            // The button is also added to the base footer's control list.
            _lineButtons.Add(lineBtn);
            _controls.Add(lineBtn);
        }

        public void UpdateLineButtons(int selectedLinesCount, int avalableLinesCount)
        {
            // For 10 buttons, 3 selected lines and 7 available, indices 0–2 get up_1, 3–6 get up_2
            // and 7–9 get lock. The selected check comes first, so a selected button stays
            // touchable even beyond the available count.
            for (int i = 0; i < _lineButtons.Count; i++)
            {
                if (i < selectedLinesCount)
                {
                    _lineButtons[i].PostStateMachineEvent("up_1");
                    _lineButtons[i].IsTouchable = true;
                }
                else if (i >= avalableLinesCount)
                {
                    _lineButtons[i].PostStateMachineEvent("lock");
                    _lineButtons[i].IsTouchable = false;
                }
                else
                {
                    _lineButtons[i].PostStateMachineEvent("up_2");
                    _lineButtons[i].IsTouchable = true;
                }
            }
        }
    }
}
