/*
 * Builds the listener set for slot 54 on the common builder. Only the end of free spin step
 * changes: it adds a custom win/lose listener centered over the slot with a 0.6 fade.
 */
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Stages.Panels;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    public class Slot54ListenersBuilder : CommonSlotListenersBuilder
    {
        public Slot54ListenersBuilder(ApplicationEventsAggregator applicationEventsAggregator,
            TopPanelControllerBase topPanelController,
            ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            IComponentManager componentManager,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            int gameSubTypeId,
            string name,
            System.Action raiseToTop,
            IEventAggregator eventAggregator)
            : base(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, eventAggregator)
        {
        }

        #region Overrides of SlotListenersBuilder

        public override void EndOfFreeSpinListerner()
        {
            // The nested initializer edits the listener's own PopupConfig rather than replacing
            // it. Only these two properties differ from the listener's own settings.
            var listener = new CustomEndOfFreeSpinWinLoseListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator) { PopupConfig = { NeedCenterOverSlot = true, Fade = 0.6f} };
            _listeners.Add(listener);
        }

        #endregion
    }
}
