/*
 * Extends the progress panel with free-spin reactions: magic-orb free spins hide the view, other
 * free spins lock it, and the end of free spins shows it again.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.Components.ProgressPanel;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenProgressPanel : ProgressPanel
    {
        private readonly HalloweenProgressPanelView _view;

        public HalloweenProgressPanel(HalloweenProgressPanelView view, List<int> progressIcons) : base(view, progressIcons)
        {
            _view = view;
        }

        public void OnFreeSpin(bool isMagicOrb)
        {
            if (isMagicOrb)
            {
                _view.Hide();
                return;
            }

            _view.Lock();
        }

        public void OnEndFreeSpin()
        {
            _view.Show();
        }
    }
}
