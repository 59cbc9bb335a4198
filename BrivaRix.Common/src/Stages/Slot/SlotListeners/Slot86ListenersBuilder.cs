/*
 * Builds per-game sets of slot listeners on top of two shared builder bases,
 * CommonSlotListenersBuilder and GameStateMachineSlotListenersBuilder. Each constructor passes its
 * arguments unchanged to the base. It then tunes the popup configs (StartOfFreeSpinConfig,
 * EndOfFreeSpinConfig, PaytableConfig) by setting Fade and the centering flags. The overrides
 * build listeners from the builder's stored fields and append them to _listeners: most replace one
 * listener, and the Slot90 override adds one after the base set. Overrides that assign a builder
 * config to a listener pick up the constructor's values, while overrides that set the listener's
 * own PopupConfig do not read the builder configs. The Slot86 overrides install the Slot86
 * free-spin, respin and last-respin listeners, which mute and restore the free-spins background
 * around respins and scatters.
 */
namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    using System;
    using System.Threading;

    using ApiCommunication;

    using Evtero;
    using Evtero.Events;

    using global::Plugin.Common.Slot;
    using global::Plugin.Common.Slot.Events;
    using static global::Plugin.Common.Slot.Events.SlotEvents;

    using ReelsEngine.BaseGame;
    using ReelsEngine.EventArgs.FreeSpins;
    using ReelsEngine.EventArgs.ReSpins;
    using Slots.Common;

    using BrivaRix.Common.Screens;
    using BrivaRix.Common.Stages.Panels;

    /// <summary>
    /// Builder for slot 92: keeps the common listener set but swaps in a different end-of-free-spin
    /// listener, and adjusts the start-of-free-spin and paytable popups.
    /// </summary>
    public class Slot92ListenersBuilder : CommonSlotListenersBuilder
    {
        /// <summary>
        /// The tweaks below run after the base constructor. They therefore change whatever config
        /// objects the base created, and those properties must already be non-null or the first
        /// assignment throws a NullReferenceException.
        /// </summary>
        public Slot92ListenersBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(
                applicationEventsAggregator,
                topPanelController,
                screenFactory,
                cancellationToken,
                screen,
                componentManager,
                currentSlot,
                gameSubTypeId,
                name,
                raiseToTop,
                eventAggregator)
        {
            // need center
            this.StartOfFreeSpinConfig.NeedCenterVertical = true;
            // Only vertical centering and fade are set for the start-of-free-spin popup, so its
            // NeedCenterOverSlot keeps whatever value the base gave it, unlike the paytable below.
            this.StartOfFreeSpinConfig.Fade = 0.75f;

            // paytableConfig
            this.PaytableConfig.NeedCenterOverSlot = false;
            // Paytable uses the same 0.75 fade as the start-of-free-spin popup, so changing one
            // alone makes the two popups dim differently.
            this.PaytableConfig.NeedCenterVertical = true;
            this.PaytableConfig.Fade = 0.75f;
        }

        #region Overrides of SlotListenersBuilderBase

        /// <summary>
        /// Replaces the base end-of-free-spin listener with
        /// CustomEndOfFreeSpinWithCommonLoseListener; this constructor never touches
        /// EndOfFreeSpinConfig.
        /// </summary>
        public override void EndOfFreeSpinListerner()
        {
            // RaiseToTop goes into the listener's onShow slot, so the listener can call it when
            // its popup appears; the arguments follow the listener constructor order used
            // throughout this file.
            var l = new CustomEndOfFreeSpinWithCommonLoseListener(
                    this._screenFactory,
                    this._cancellationToken,
                    this._screen,
                    this.RaiseToTop,
                    this._currentSlot,
                    this._componentManager,
                    this._eventAggregator);
            // The listener's own PopupConfig is set field by field here, so values placed on the
            // builder's EndOfFreeSpinConfig would not reach this popup through this method.
            l.PopupConfig.NeedCenterOverSlot = false;
            l.PopupConfig.NeedCenterVertical = true;
            l.PopupConfig.Fade = 0.75f;
            // Registering the listener is what makes it part of the built set; a listener created
            // but not added is simply dropped.
            this._listeners.Add(l);
        }

        #endregion
    }

    /// <summary>
    /// The slot 93 listeners builder.
    /// </summary>
    internal class Slot93ListenersBuilder : GameStateMachineSlotListenersBuilder
    {
        /// <summary>
        /// Slot 93 gives all three popups the same settings (not centered over the slot, centered
        /// vertically, fade 0.8) on the game-state-machine base.
        /// </summary>
        public Slot93ListenersBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(
                applicationEventsAggregator,
                topPanelController,
                screenFactory,
                cancellationToken,
                screen,
                componentManager,
                currentSlot,
                gameSubTypeId,
                name,
                raiseToTop,
                eventAggregator)
        {
            this.EndOfFreeSpinConfig.NeedCenterOverSlot = false;
            this.EndOfFreeSpinConfig.NeedCenterVertical = true;
            this.EndOfFreeSpinConfig.Fade = 0.8f;

            this.StartOfFreeSpinConfig.NeedCenterOverSlot = false;
            this.StartOfFreeSpinConfig.NeedCenterVertical = true;
            this.StartOfFreeSpinConfig.Fade = 0.8f;

            this.PaytableConfig.NeedCenterOverSlot = false;
            this.PaytableConfig.NeedCenterVertical = true;
            this.PaytableConfig.Fade = 0.8f;
        }

        #region Overrides of SlotListenersBuilderBase

        /// <summary>
        /// Uses CustomEndOfFreeSpinWinLoseListener instead of the base end-of-free-spin listener.
        /// </summary>
        public override void EndOfFreeSpinListerner()
        {
            var l = new CustomEndOfFreeSpinWinLoseListener(
                this._screenFactory,
                this._cancellationToken,
                this._screen,
                this.RaiseToTop,
                this._currentSlot,
                this._componentManager,
                this._eventAggregator);
            // This popup is configured directly on the listener, so the 0.8 fade given to
            // EndOfFreeSpinConfig in the constructor does not apply here.
            l.PopupConfig.NeedCenterOverSlot = false;
            l.PopupConfig.NeedCenterVertical = true;
            // Fade 0.6 is lighter than the 0.8 used by the other two popups of this game.
            l.PopupConfig.Fade = 0.6f;
            this._listeners.Add(l);
        }

        #endregion
    }

    /// <summary>
    /// The slot 94 listeners builder.
    /// </summary>
    internal class Slot94ListenersBuilder : CommonSlotListenersBuilder
    {
        /// <summary>
        /// Slot 94 replaces the base config objects outright instead of editing them.
        /// </summary>
        public Slot94ListenersBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            IScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(
                applicationEventsAggregator,
                topPanelController,
                screenFactory,
                cancellationToken,
                screen,
                componentManager,
                currentSlot,
                gameSubTypeId,
                name,
                raiseToTop,
                eventAggregator)
        {
            // A fresh PopupSlotConfig is created, so any property not listed in the initializer
            // takes PopupSlotConfig's own default rather than a value the base may have set.
            this.StartOfFreeSpinConfig = new PopupSlotConfig
                {
                    Fade = 0.85f,
                    NeedCenterOverSlot = false,
                    NeedCenterVertical = true
                };

            this.EndOfFreeSpinConfig = new PopupSlotConfig
                {
                    Fade = 0.85f,
                    NeedCenterOverSlot = false,
                    NeedCenterVertical = true
                };

            // The three configs carry identical values (fade 0.85, not over slot, vertically
            // centered) but are separate instances, so editing one later leaves the others
            // unchanged.
            this.PaytableConfig = new PopupSlotConfig
                {
                    Fade = 0.85f,
                    NeedCenterOverSlot = false,
                    NeedCenterVertical = true
                };
        }

        /// <summary>
        /// Swaps in EndOfFreeSpinLoseWinListener for the end-of-free-spin popup.
        /// </summary>
        public override void EndOfFreeSpinListerner()
        {
            var listener = new EndOfFreeSpinLoseWinListener(
                this._screenFactory,
                this._cancellationToken,
                this._screen,
                this.RaiseToTop,
                this._currentSlot,
                this._componentManager,
                this._eventAggregator);

            // Hands the builder's EndOfFreeSpinConfig to the listener, so the 0.85 fade and
            // centering from the constructor govern this popup.
            listener.PopupConfig = this.EndOfFreeSpinConfig;
            this._listeners.Add(listener);
        }
    }

    /// <summary>
    /// The slot 97 listeners builder.
    /// </summary>
    internal class Slot97ListenersBuilder : CommonSlotListenersBuilder
    {
        /// <summary>
        /// Slot 97 edits the base configs in place, setting only vertical centering and a 0.75
        /// fade, so NeedCenterOverSlot stays as the base left it on all three.
        /// </summary>
        public Slot97ListenersBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            IScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(
                applicationEventsAggregator,
                topPanelController,
                screenFactory,
                cancellationToken,
                screen,
                componentManager,
                currentSlot,
                gameSubTypeId,
                name,
                raiseToTop,
                eventAggregator)
        {
            this.PaytableConfig.NeedCenterVertical = true;
            this.PaytableConfig.Fade = 0.75f;

            this.StartOfFreeSpinConfig.NeedCenterVertical = true;
            this.StartOfFreeSpinConfig.Fade = 0.75f;

            this.EndOfFreeSpinConfig.NeedCenterVertical = true;
            this.EndOfFreeSpinConfig.Fade = 0.75f;
        }

        #region Overrides of SlotListenersBuilderBase

        /// <summary>
        /// Replaces the base start-of-free-spin listener with CustomStartOfFreeSpinListener.
        /// </summary>
        public override void BuildStartFreeSpinListerner()
        {
            var listener = new CustomStartOfFreeSpinListener(
                _screenFactory,
                _cancellationToken,
                _screen,
                RaiseToTop,
                _currentSlot,
                _componentManager,
                _eventAggregator);

            // Without this assignment the listener would keep its own default PopupConfig rather
            // than the tuned start-of-free-spin settings.
            listener.PopupConfig = StartOfFreeSpinConfig;
            _listeners.Add(listener);
        }

        /// <summary>
        /// Also replaces the end-of-free-spin listener, so both free-spin popups of this game come
        /// from custom listeners.
        /// </summary>
        public override void EndOfFreeSpinListerner()
        {
            var listener = new CustomEndOfFreeSpinListener(
                _screenFactory,
                _cancellationToken,
                _screen,
                RaiseToTop,
                _currentSlot,
                _componentManager,
                _eventAggregator);

            // The listener receives EndOfFreeSpinConfig, so the constructor's vertical centering
            // and 0.75 fade apply to it.
            listener.PopupConfig = this.EndOfFreeSpinConfig;
            _listeners.Add(listener);
        }

        #endregion
    }

    /// <summary>
    /// Slot 90 keeps every base listener, including the end-of-free-spin one, and adds one extra
    /// popup listener; all three configs get fade 0.8 and vertical centering.
    /// </summary>
    internal class Slot90ListenersBuilder : GameStateMachineSlotListenersBuilder
    {
        public Slot90ListenersBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(
                applicationEventsAggregator,
                topPanelController,
                screenFactory,
                cancellationToken,
                screen,
                componentManager,
                currentSlot,
                gameSubTypeId,
                name,
                raiseToTop,
                eventAggregator)
        {
            this.StartOfFreeSpinConfig.Fade = 0.8f;
            this.StartOfFreeSpinConfig.NeedCenterVertical = true;

            this.EndOfFreeSpinConfig.Fade = 0.8f;
            this.EndOfFreeSpinConfig.NeedCenterVertical = true;

            this.PaytableConfig.Fade = 0.8f;
            this.PaytableConfig.NeedCenterVertical = true;
        }

        /// <summary>
        /// Extends popup listener building rather than replacing it.
        /// </summary>
        public override void BuildPopupListeners()
        {
            // Calling the base first keeps all standard popup listeners in the list and places the
            // extra one after them; without it only NKindeInRowListener would be registered.
            base.BuildPopupListeners();

            // NKindeInRowListener
            this._listeners.Add(
                new NKindeInRowListener(
                    _componentManager,
                    _screenFactory,
                    _screen,
                    RaiseToTop,
                    _currentSlot,
                    _cancellationToken,
                    _eventAggregator));
        }
    }

    /// <summary>
    /// The slot 98 listeners builder.
    /// </summary>
    internal class Slot98ListenersBuilder : GameStateMachineSlotListenersBuilder
    {
        /// <summary>
        /// Slot 98 sets all three popups to not centered over the slot, vertically centered, fade
        /// 0.9.
        /// </summary>
        public Slot98ListenersBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(
                applicationEventsAggregator,
                topPanelController,
                screenFactory,
                cancellationToken,
                screen,
                componentManager,
                currentSlot,
                gameSubTypeId,
                name,
                raiseToTop,
                eventAggregator)
        {
            // EndOfFreeSpinConfig
            this.EndOfFreeSpinConfig.NeedCenterOverSlot = false;
            this.EndOfFreeSpinConfig.NeedCenterVertical = true;
            this.EndOfFreeSpinConfig.Fade = 0.9f;

            // StartOfFreeSpinConfig
            this.StartOfFreeSpinConfig.NeedCenterOverSlot = false;
            this.StartOfFreeSpinConfig.NeedCenterVertical = true;
            this.StartOfFreeSpinConfig.Fade = 0.9f;

            // PaytableConfig
            this.PaytableConfig.NeedCenterOverSlot = false;
            this.PaytableConfig.NeedCenterVertical = true;
            this.PaytableConfig.Fade = 0.9f;
        }

        #region Overrides of SlotListenersBuilderBase

        /// <summary>
        /// Swaps in CustomEndOfFreeSpinWinLoseListener for the end-of-free-spin popup.
        /// </summary>
        public override void EndOfFreeSpinListerner()
        {
            var l = new CustomEndOfFreeSpinWinLoseListener(
                    this._screenFactory,
                    this._cancellationToken,
                    this._screen,
                    this.RaiseToTop,
                    this._currentSlot,
                    this._componentManager,
                    this._eventAggregator);
            // The listener's PopupConfig is set directly, with the same values as
            // EndOfFreeSpinConfig, so changing only one of the two places leaves this popup out of
            // step with the builder config.
            l.PopupConfig.NeedCenterOverSlot = false;
            l.PopupConfig.NeedCenterVertical = true;
            l.PopupConfig.Fade = 0.9f;
            this._listeners.Add(l);
        }

        #endregion
    }

    /// <summary>
    /// The slot 87 listener builder.
    /// </summary>
    internal class Slot87ListenerBuilder : GameStateMachineSlotListenersBuilder
    {
        /// <summary>
        /// One fade value shared by all three popups of slot 87, so changing it changes start, end
        /// and paytable together.
        /// </summary>
        private const float FADE = 0.7f;

        public Slot87ListenerBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(
                applicationEventsAggregator,
                topPanelController,
                screenFactory,
                cancellationToken,
                screen,
                componentManager,
                currentSlot,
                gameSubTypeId,
                name,
                raiseToTop,
                eventAggregator)
        {
            // StartOfFreeSpinConfig
            this.StartOfFreeSpinConfig.NeedCenterOverSlot = false;
            this.StartOfFreeSpinConfig.NeedCenterVertical = true;
            this.StartOfFreeSpinConfig.Fade = FADE;

            // EndOfFreeSpinConfig
            this.EndOfFreeSpinConfig.NeedCenterVertical = true;
            this.EndOfFreeSpinConfig.NeedCenterOverSlot = false;
            this.EndOfFreeSpinConfig.Fade = FADE;

            // PaytableConfig
            this.PaytableConfig.NeedCenterOverSlot = false;
            this.PaytableConfig.NeedCenterVertical = true;
            this.PaytableConfig.Fade = FADE;
        }

        #region Overrides of SlotListenersBuilderBase

        /// <summary>
        /// Replaces the base end-of-free-spin listener with CustomEndOfFreeSpinWinLoseListener.
        /// </summary>
        public override void EndOfFreeSpinListerner()
        {
            var listener = new CustomEndOfFreeSpinWinLoseListener(
                _screenFactory,
                _cancellationToken,
                _screen,
                RaiseToTop,
                _currentSlot,
                _componentManager,
                _eventAggregator);

            // Passing the builder config means this popup uses FADE and the centering flags set in
            // the constructor.
            listener.PopupConfig = EndOfFreeSpinConfig;
            _listeners.Add(listener);
        }

        #endregion
    }

    /// <summary>
    /// The slot 86 listeners builder.
    /// </summary>
    internal class Slot86ListenersBuilder : CommonSlotListenersBuilder
    {
        /// <summary>
        /// Slot 86 swaps in its own listeners for free-spin start, respin start and the last
        /// respin, each of which also drives the free-spins background and its sound.
        /// </summary>
        public Slot86ListenersBuilder(
            ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(
                applicationEventsAggregator,
                topPanelController,
                screenFactory,
                cancellationToken,
                screen,
                componentManager,
                currentSlot,
                gameSubTypeId,
                name,
                raiseToTop,
                eventAggregator)
        {
            // Only the start-of-free-spin popup is centered over the slot; the end and paytable
            // popups set this flag to false.
            this.StartOfFreeSpinConfig.NeedCenterOverSlot = true;
            this.StartOfFreeSpinConfig.NeedCenterVertical = true;
            this.StartOfFreeSpinConfig.Fade = 0.7f;

            this.EndOfFreeSpinConfig.NeedCenterOverSlot = false;
            this.EndOfFreeSpinConfig.NeedCenterVertical = true;
            this.EndOfFreeSpinConfig.Fade = 0.7f;

            this.PaytableConfig.NeedCenterOverSlot = false;
            this.PaytableConfig.NeedCenterVertical = true;
            // The paytable uses fade 0.8, a little stronger than the 0.7 used by the two free-spin
            // popups.
            this.PaytableConfig.Fade = 0.8f;
        }

        #region Overrides of SlotListenersBuilderBase

        /// <summary>
        /// Uses Slot86StartOfFreeSpinListener, which stops FreeSpinsBgSound when a Start arrives
        /// with CurrentFreeSpins equal to 0 and then runs the normal start handling.
        /// </summary>
        public override void BuildStartFreeSpinListerner()
        {
            var listener = new Slot86StartOfFreeSpinListener(
                this._screenFactory,
                this._cancellationToken,
                this._screen,
                this.RaiseToTop,
                this._currentSlot,
                this._componentManager,
                this._eventAggregator);
            // The listener takes StartOfFreeSpinConfig, so it is centered over the slot with fade
            // 0.7.
            listener.PopupConfig = this.StartOfFreeSpinConfig;
            this._listeners.Add(listener);
        }

        /// <summary>
        /// Uses Slot86StartOfReSpinListener, which also handles respin End and plays or resets the
        /// slot's respin sound holder.
        /// </summary>
        public override void BuildStartReSpinListener()
        {
            // On respin start this listener awaits OnRespin, posts "sound_play" to the respin
            // sound, then stops the background sound during auto spins or mutes the free-spins
            // background during free spins. End reverses both.
            var listener = new Slot86StartOfReSpinListener(
                this._screenFactory,
                this._cancellationToken,
                this._screen,
                this.RaiseToTop,
                this._currentSlot,
                this._componentManager,
                this._eventAggregator);
            // Only the two centering flags are set, so this popup's Fade stays at the listener's
            // default instead of a builder config value.
            listener.PopupConfig.NeedCenterOverSlot = true;
            listener.PopupConfig.NeedCenterVertical = true;
            this._listeners.Add(listener);
        }

        /// <summary>
        /// Uses Slot86LastReSpinListener. During free spins it mutes the free-spins background when
        /// a scatter starts and shows the background again when the scatter finishes.
        /// </summary>
        public override void BuildEndReSpinListener()
        {
            var listener = new Slot86LastReSpinListener(
                this._screenFactory,
                this._cancellationToken,
                this._screen,
                this.RaiseToTop,
                this._currentSlot,
                this._componentManager,
                this._eventAggregator);
            // As with the respin-start popup, only centering is set here and Fade keeps the
            // listener's default.
            listener.PopupConfig.NeedCenterOverSlot = true;
            listener.PopupConfig.NeedCenterVertical = true;
            this._listeners.Add(listener);
        }

        #endregion
    }
}
