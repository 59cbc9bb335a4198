namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    using System;
    using System.Threading;

    using global::BrivaRix.Common.Screens;

    using Evtero;

    using global::Plugin.Common.Slot;
    using ReelsEngine.BaseGame;
    using ReelsEngine.EventArgs.FreeSpins;
    using Slots.Common;

    /// <summary>A slot 86 start of free spin listener.</summary>
    public class Slot86StartOfFreeSpinListener : StartOfFreeSpinListener
    {
        /// <summary>Initializes a new instance of the BrivaRix.Common.Stages.Slot.SlotListeners.Slot86StartOfFreeSpinListener class.</summary>
        /// <param name="screenFactory">              The screen factory.</param>
        /// <param name="cancellationToken">          The cancellation token.</param>
        /// <param name="screen">                     The screen.</param>
        /// <param name="onShow">                     The on show.</param>
        /// <param name="currentSlot">                The current slot.</param>
        /// <param name="componentManager">           Manager for component.</param>
        /// <param name="eventAggregator">            The event aggregator.</param>
        public Slot86StartOfFreeSpinListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator)
            : base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
        {
        }

        #region Overrides of StartOfFreeSpinListener

        /// <summary>Handles the start of free spins; stops the free spins background sound before the first free spin.</summary>
        /// <param name="message">The message.</param>
        public override void Handle(Start message)
        {
            // A CurrentFreeSpins of 0 means no free spin has been played yet, so the background
            // sound is stopped only at the very start; later Start messages leave it playing. The
            // null check covers slots that have no such sound.
            if (message.CurrentFreeSpins == 0 && this.FreeSpinsBgSound != null)
            {
                this.FreeSpinsBgSound.Stop();
            }

            // The base handler always runs, after the sound is stopped.
            base.Handle(message);
        }

        #endregion
    }
}
