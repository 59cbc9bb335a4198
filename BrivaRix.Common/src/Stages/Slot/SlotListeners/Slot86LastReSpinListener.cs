namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    using System;
    using System.Threading;

    using global::BrivaRix.Common.Screens;

    using Evtero;
    using Evtero.Events;

    using global::Plugin.Common.Slot;
    using static global::Plugin.Common.Slot.Events.SlotEvents;

    using ReelsEngine.BaseGame;

    using Slots.Common;

    /// <summary>A slot 86 last re spin listener.</summary>
    public class Slot86LastReSpinListener : LastReSpinListener
    {
        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the BrivaRix.Common.Stages.Slot.SlotListeners.Slot86LastReSpinListener
        /// class.</summary>
        /// <param name="screenFactory">              The screen factory.</param>
        /// <param name="cancellationToken">          The cancellation token.</param>
        /// <param name="screen">                     The screen.</param>
        /// <param name="onShow">                     The function to call when popup is shown</param>
        /// <param name="currentSlot">                The current slot.</param>
        /// <param name="componentManager">           Manager for component.</param>
        /// <param name="eventAggregator">            The event aggregator.</param>
        public Slot86LastReSpinListener(
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            Action onShow,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            IComponentManager componentManager,
            IEventAggregator eventAggregator)
            : base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>The method was called, when the ScatterIsStarted event is occured.
        /// During free spins it mutes the free spins background.</summary>
        public override void Handle(ScatterIsStarted message)
        {
            // Mutes the free-spins background while the scatter plays; outside free spins nothing
            // happens. The gift and regular free-spin backgrounds get different silent states.
            if (this._currentSlot.SlotStateListener.IsFreeSpins && FreeSpinsBg != null)
            {
                this.FreeSpinsBg.StateMachine.PostEvent(
                   new ParamEvent<FastString>(IsGiftFreeSpins() ? "without_sound" : "without_sound_fs"));
            }
        }

        /// <summary>The method was called, when the ScatterIsFinished event is occured.
        /// During free spins it shows the free spins background again.</summary>
        public override void Handle(ScatterIsFinished message)
        {
            // Undoes the mute from ScatterIsStarted, but only if free spins are still active when
            // the scatter finishes.
            if (this._currentSlot.SlotStateListener.IsFreeSpins)
            {
                ShowFreeSpinsBg(IsGiftFreeSpins());
            }
        }

        #endregion
    }
}
