/*
 * Forwards free-spin notifications from the state provider to the Halloween progress panel, on top
 * of the base progress-panel wiring. The panel only reacts to free spins between Subscribe and
 * Unsubscribe. Unsubscribe removes the same two handlers, so each Subscribe should be paired with
 * one Unsubscribe to avoid duplicate calls.
 */
using Plugin.Common.Slot.Components.ProgressPanel;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenProgressPanelComponent : ProgressPanelComponent
    {
        /// <summary>
        /// Kept as the concrete panel type so the free-spin calls reach it. The same object is also
        /// passed to the base.
        /// </summary>
        private readonly HalloweenProgressPanel _progressPanel;
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;

        public HalloweenProgressPanelComponent(HalloweenProgressPanel progressPanel, SlotBonus progressBonus, HalloweenFreeSpinStateProvider freeSpinStateProvider)
            : base(progressPanel, progressBonus)
        {
            _progressPanel = progressPanel;
            _freeSpinStateProvider = freeSpinStateProvider;
        }

        /// <summary>
        /// The base subscription runs first, then the free-spin handlers are added.
        /// </summary>
        public override void Subscribe()
        {
            base.Subscribe();
            _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin += OnFreeSpin;
        }

        /// <summary>
        /// isMagicOrb is passed through unchanged.
        /// </summary>
        private void OnFreeSpin(bool isMagicOrb)
        {
            _progressPanel.OnFreeSpin(isMagicOrb);
        }

        private void OnEndFreeSpin()
        {
            _progressPanel.OnEndFreeSpin();
        }

        /// <summary>
        /// The free-spin handlers are removed, then the base unsubscription runs.
        /// </summary>
        public override void Unsubscribe()
        {
            // Steps run in the reverse of Subscribe's order: these handlers are removed first,
            // then the base unsubscription runs.
            _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin -= OnFreeSpin;
            base.Unsubscribe();
        }
    }
}
