namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    using global::BrivaRix.Common.Screens;
    using Evtero;
    using Evtero.Events;
    using Evtero.Scene;
    using global::Plugin.Common.Slot;
    using ReelsEngine.BaseGame;
    using ReelsEngine.EventArgs.ReSpins;
    using Slots.Common;
    using System;
    using System.Threading;

    /// <summary>
    /// A slot 86 start of re spin listener.
    /// </summary>
    /// <seealso cref="T:BrivaRix.Common.Stages.Slot.SlotListeners.StartOfReSpinListener"/>
    /// <seealso cref="T:Slots.Common.IListener{ReelsEngine.EventArgs.ReSpins.End}"/>
    public class Slot86StartOfReSpinListener : StartOfReSpinListener, IListener<End>
    {
        /// <summary>Holds the respin sound</summary>
        private SceneObject _respinSound;

        /// <summary>Initializes a new instance of the BrivaRix.Common.Stages.Slot.SlotListeners.Slot86StartOfReSpinListener class.</summary>
        /// <param name="screenFactory">              The screen factory.</param>
        /// <param name="cancellationToken">          The cancellation token.</param>
        /// <param name="screen">                     The screen.</param>
        /// <param name="onShow">                     The on show.</param>
        /// <param name="currentSlot">                The current slot.</param>
        /// <param name="componentManager">           Manager for component.</param>
        /// <param name="eventAggregator">            The event aggregator.</param>
        /// <param name="showPopup">                  (Optional) True to show popup.</param>
        public Slot86StartOfReSpinListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator, bool showPopup = true)
            : base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator, showPopup)
        {
            // The respin sound holder is fetched once at construction; it may be null, so every
            // use below checks it and its StateMachine first.
            this._respinSound = currentSlot.GetRespinSoundHolder();
        }

        #region IListener<Start> Members

        /// <summary>Handles the start of ReSpins.</summary>
        /// <param name="message">The message.</param>
        public override async void Handle(Start message)
        {
            // The respin sound starts only after OnRespin has finished. The method is async void,
            // so the caller does not wait for it and any exception after the await is not returned
            // to the caller.
            await OnRespin(message);
            if (this._respinSound != null && this._respinSound.StateMachine != null)
            {
                this._respinSound.StateMachine.PostEvent(new ParamEvent<FastString>("sound_play"));
            }

            // During auto spins the free-spins background sound is stopped so it does not play
            // over the respin sound; during free spins the background is switched to a silent
            // state instead. Which silent state is used depends on whether the free spins are gift
            // spins.
            if (_currentSlot.SlotStateListener.IsAutoSpins && FreeSpinsBgSound != null)
            {
                FreeSpinsBgSound.Stop();
            }
            else if (_currentSlot.SlotStateListener.IsFreeSpins && this.FreeSpinsBg != null)
            {
                // FreeSpinsBg is null-checked, but its StateMachine is assumed to be present.
                FreeSpinsBg.StateMachine.PostEvent(new ParamEvent<FastString>(IsGiftFreeSpins() ? "without_sound" : "without_sound_fs"));
            }
        }

        #endregion

        #region IListener<End> Members

        /// <summary>Handles the end of ReSpins.</summary>
        /// <param name="message">The message.</param>
        public void Handle(End message)
        {
            // Puts the respin sound back to its "default" state, undoing the "sound_play" event
            // posted when respins started.
            if (this._respinSound != null && this._respinSound.StateMachine != null)
            {
                this._respinSound.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
            }

            // Reverses the start handler: the background sound is resumed during auto spins, and
            // the free-spins background is shown again during free spins.
            if (_currentSlot.SlotStateListener.IsAutoSpins && FreeSpinsBgSound != null)
            {
                FreeSpinsBgSound.Play();
            }
            else if (_currentSlot.SlotStateListener.IsFreeSpins)
            {
                ShowFreeSpinsBg(IsGiftFreeSpins());
            }
        }

        #endregion
    }
}
