/*
 * Progress panel that keeps the base Curent value matched to the drawn progress and forwards show
 * and hide calls to HalloweenFreeSpinPanelView.
 */
using System.Collections.Generic;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinPanel : Components.ProgressPanel.ProgressPanel
    {
        private readonly HalloweenFreeSpinPanelView _view;

        public HalloweenFreeSpinPanel(HalloweenFreeSpinPanelView view, List<int> progressIcons) : base(view, progressIcons)
        {
            _view = view;
        }

        public void OnBeginFreeSpin(ProgressiveState progressiveState)
        {
            // Curent and the view are both set from the same progressiveState, so the stored and
            // drawn progress agree.
            Curent = progressiveState.currentProgress;
            _view.InitProgress(progressiveState.currentProgress, progressiveState.progressiveSize, progressiveState.coinsPrizePool);
        }

        public void OnOrbFreeSpin()
        {
            _view.Show();
        }

        public void OnEndOrbFreeSpin()
        {
            _view.Hide();
        }
    }
}
