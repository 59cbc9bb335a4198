/*
 * Builds the listener set for slot 74 on the common builder. Popup listeners are rebuilt without
 * the base version: a generic popup listener, a custom extra win listener centered over the slot,
 * a gift free spin listener, and a gift spin listener centered over the slot. The start and end
 * re-spin steps each add one listener. Both pass it through a shared helper that gives the two the
 * same placement and no fade.
 */
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Panels;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using Slots.Common;
using System;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    /// <summary>
    /// 74 slot listeners builder.
    /// </summary>
    public class Slot74ListenerBuilder : CommonSlotListenersBuilder
    {
        #region Constructors

        public Slot74ListenerBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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
            : base(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, eventAggregator)
        {
        }

        #endregion

        #region Overrides of SlotListenersBuilder

        public override void BuildPopupListeners()
        {
            // base.BuildPopupListeners is not called, so these four listeners, in this order, are
            // the whole popup set this step adds.
            _listeners.Add(new GenericPopupListener(_screenFactory, _cancellationToken, _screen, _componentManager,
                _eventAggregator));

            var spawnWild = new CustomExtraWinListener(_componentManager, _screenFactory, _screen, _cancellationToken, _currentSlot, _gameSubTypeId, _eventAggregator);
            spawnWild.PopupConfig.NeedCenterOverSlot = true;
            _listeners.Add(spawnWild);

            // Unlike its neighbors, this listener keeps its own popup config untouched.
            _listeners.Add(new GiftFreeSpinListener(_screenFactory, _screen, _currentSlot, _componentManager, _cancellationToken, _eventAggregator));

            var giftBubblesListener = new GiftSpinListener(_screenFactory, _screen, _currentSlot,
                            _componentManager, _cancellationToken, _eventAggregator);
            giftBubblesListener.PopupConfig.NeedCenterOverSlot = true;
            _listeners.Add(giftBubblesListener);
        }

        public override void BuildStartReSpinListener()
        {
            var listener = new StartOfReSpinListener(_screenFactory, _cancellationToken, _screen,
                RaiseToTop, _currentSlot, _componentManager,
                _eventAggregator, true);
            ConfigurateReSpinListener(listener);
            _listeners.Add(listener);
        }

        public override void BuildEndReSpinListener()
        {
            var listener = new LastReSpinListener(_screenFactory, _cancellationToken,
                _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator);
            ConfigurateReSpinListener(listener);
            _listeners.Add(listener);
        }

        /// <summary>
        /// Shared by both re-spin steps so the start and end popups match: zero fade, centered over
        /// the slot and centered vertically. It accepts both listener types because both derive
        /// from AbstractFreeSpinListenerListener.
        /// </summary>
        private void ConfigurateReSpinListener(AbstractFreeSpinListenerListener listener)
        {
            listener.PopupConfig.Fade = 0;
            listener.PopupConfig.NeedCenterOverSlot = true;
            listener.PopupConfig.NeedCenterVertical = true;
        }

        #endregion
    }
}
