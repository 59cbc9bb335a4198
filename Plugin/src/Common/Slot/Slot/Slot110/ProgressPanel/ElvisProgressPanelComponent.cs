/*
 * A progress panel component that locks the panel when free spins start and unlocks it when they
 * stop. It skips the panel animation on every skip event. Load stores the slot state that
 * ProcessEnvironment subscribes to, so Load must come first. Unsubscribe checks for null, so it is
 * safe to call when Load never ran.
 */
using Evtero.Events;
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.Components.ProgressPanel;
using Plugin.Common.Slot.Events;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot110.ProgressPanel
{
    internal class ElvisProgressPanelComponent : ProgressPanelComponent, IListener<SkipEvents.Triggered>
    {
        private SlotStateProvider _slotState;

        public ElvisProgressPanelComponent(Components.ProgressPanel.ProgressPanel progressPanel, SlotBonus progressBonus) : base(progressPanel, progressBonus)
        {
        }

        public override void Subscribe()
        {
            // The component registers itself as a listener before the base subscribes, which lets
            // it receive SkipEvents.Triggered.
            MachineEnvironment.EventAggregator.AddListener(this);
            base.Subscribe();
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotState = context.SlotState;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            base.ProcessEnvironment(environment);
            _slotState.StartFreeSpins += PanelLock;
            _slotState.StopFreeSpins += UnlockPanel;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            MachineEnvironment.EventAggregator.RemoveListener(this);
            if (_slotState != null)
            {
                _slotState.StartFreeSpins -= PanelLock;
                _slotState.StopFreeSpins -= UnlockPanel;
            }
        }

        private void UnlockPanel(SpinResponse spinResponse)
        {
            Panel.Unlock();
        }

        private void PanelLock(SpinResponse spinResponse)
        {
            Panel.Lock();
        }

        /// <summary>
        /// Overridden with an empty body, so the base class's handling of this transition does
        /// nothing here.
        /// </summary>
        protected override void OnInitToIdle(Event @event)
        {
        }

        public void Handle(SkipEvents.Triggered message)
        {
            Panel.SkipAnimation();
        }
    }
}
