/*
 * Builds the listener set for slot 52 on the common builder. The constructor is left as it is, and
 * only the start and end of free spin steps are replaced, each with a custom listener whose popup
 * is centered over the slot.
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
    public class Slot52ListenersBuilder : CommonSlotListenersBuilder
    {
        public Slot52ListenersBuilder(ApplicationEventsAggregator applicationEventsAggregator,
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

        public override void BuildStartFreeSpinListerner()
        {
            // The nested initializer sets NeedCenterOverSlot on the PopupConfig object the
            // listener already owns; it does not assign a new config. The listener's other popup
            // settings stay as it created them.
            var listener = new CustomStartOfFreeSpinListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator)
            {
                PopupConfig = { NeedCenterOverSlot = true }
            };
            _listeners.Add(listener);
        }

        public override void EndOfFreeSpinListerner()
        {
            // Uses the same in-place initializer pattern as the start listener above.
            var listener = new CustomEndOfFreeSpinWithCommonLoseListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator)
            {
                PopupConfig = { NeedCenterOverSlot = true }
            };
            _listeners.Add(listener);
        }

        #endregion
    }
}
