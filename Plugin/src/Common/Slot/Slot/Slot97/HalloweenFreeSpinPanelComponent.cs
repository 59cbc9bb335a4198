/*
 * Connects the free-spin panel to the free-spin state provider: a magic-orb begin resets progress
 * to zero and redraws the panel, each magic-orb free spin shows it and the end of free spins hides
 * it. Initialize copies the spin result's freeSpinsAmount into the coins prize pool before the
 * base initializes. ProcessBonusResult adds the spins won in the bonus to the current response and
 * announces the new counts with a Recovery message.
 */
using System;
using Plugin.Common.Slot.Components.ProgressPanel;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinPanelComponent : Components.ProgressPanel.ProgressPanelComponent
    {
        private readonly HalloweenFreeSpinPanel _progressPanel;
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;

        public HalloweenFreeSpinPanelComponent(HalloweenFreeSpinPanel progressPanel, SlotBonus progressBonus, HalloweenFreeSpinStateProvider freeSpinStateProvider) : base(progressPanel, progressBonus)
        {
            _progressPanel = progressPanel;
            _freeSpinStateProvider = freeSpinStateProvider;
        }

        public override void Initialize()
        {
            // Set before base.Initialize so the base starts from this pool value.
            ProgressiveState.coinsPrizePool = SpinResult.freeSpinsAmount;
            base.Initialize();
        }

        public override void Subscribe()
        {
            _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin += OnFreeSpin;
            _freeSpinStateProvider.BeginFreeSpin += OnBeginFreeSpin;
        }

        private void OnBeginFreeSpin(bool isMagicOrb)
        {
            if (isMagicOrb)
            {
                // Each magic-orb round starts from an empty panel.
                ProgressiveState.currentProgress = 0;
                _progressPanel.OnBeginFreeSpin(ProgressiveState);
            }
        }
        private void OnFreeSpin(bool isMagicOrb)
        {
            if (isMagicOrb)
            {
                _progressPanel.OnOrbFreeSpin();
            }
        }
        private void OnEndFreeSpin()
        {
            _progressPanel.OnEndOrbFreeSpin();
        }

        public override void Unsubscribe()
        {
            _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin -= OnFreeSpin;
            _freeSpinStateProvider.BeginFreeSpin -= OnBeginFreeSpin;
        }

        protected override void ProcessBonusResult(SlotBonusResult result)
        {
            // Clears the gift, scatter and begin flags, then adds the won spins; for example, with
            // FreeSpins.Count 5 and a FreeSpinCount of 10, Count and CurrentFreeSpins become 15
            // and TotalFreeSpins grows by 10.
            CurentResponse.IsNextSpinWillBeGift = false;
            CurentResponse.IsScatter = false;
            CurentResponse.FreeSpins.IsBegin = false;
            // result.ScatterInfo is null when the popup finished without a result; no spins are
            // added then.
            CurentResponse.FreeSpins.Count += result.ScatterInfo?.FreeSpinCount ?? 0;

            CurentResponse.freeSpinModeId = ProgressId;
            CurentResponse.CurrentFreeSpins = CurentResponse.FreeSpins.Count;
            CurentResponse.TotalFreeSpins += result.ScatterInfo?.FreeSpinCount ?? 0;
            
            // Broadcasts the updated counts together with the mode id set to ProgressId above.
            MachineEnvironment.EventAggregator.SendMessageAsync(new ReelsEngine.EventArgs.FreeSpins.Recovery(
                            CurentResponse.IsNextSpinWillBeGift,
                            CurentResponse.CurrentFreeSpins,
                            CurentResponse.TotalFreeSpins,
                            CurentResponse.FreeSpinsAmount,
                            CurentResponse.freeSpinModeId,
                            CurentResponse.IncreasingFreeSpinMultiplier));
        }
    }
}
