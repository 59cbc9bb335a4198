/*
 * Builds Slot106's popup listeners. The constructor adjusts the popup configs inherited from the
 * base builder. The two overrides add this slot's own start and end free-spin listeners to the
 * shared _listeners collection, and each listener gets its matching config as PopupConfig.
 */
using BrivaRix.Common.Screens;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using Slots.Common;
using System.Threading;

namespace BrivaRix.Common.Stages.Slot.SlotListeners.Slot106
{
    class Slot106ListenerBuilder : GameStateMachineSlotListenersBuilder
    {
        public Slot106ListenerBuilder(ApplicationEventsAggregator applicationEventsAggregator, BrivaRix.Common.Stages.Panels.TopPanelControllerBase topPanelController, ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, IComponentManager componentManager, GraphicsSlotGame<BaseReelsGame> currentSlot, int gameSubTypeId, string name, System.Action raiseToTop, IEventAggregator eventAggregator) : base(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, eventAggregator)
        {
            // The free-spin start, free-spin end and paytable popups are shifted to centre them
            // vertically. Each gets a 0.75 fade, which the listeners pass to ShowModal.
            EndOfFreeSpinConfig.NeedCenterVertical = true;
            EndOfFreeSpinConfig.Fade = 0.75f;
            StartOfFreeSpinConfig.NeedCenterVertical = true;
            StartOfFreeSpinConfig.Fade = 0.75f;
            PaytableConfig.NeedCenterVertical = true;
            PaytableConfig.Fade = 0.75f;
            // The start-slot popup is not moved right by half the contest panel width, but it
            // still gets the same 0.75 fade.
            StartSlotConfig.NeedCenterOverSlot = false;
            StartSlotConfig.Fade = 0.75f;
        }

        public override void BuildStartFreeSpinListerner()
        {
            // RaiseToTop is passed as the onShow action, which the listener attaches to each
            // popup's Show event.
            _listeners.Add(new Slot106StartOfFreeSpinListener(_screenFactory, _cancellationToken,  _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator){PopupConfig = StartOfFreeSpinConfig});
        }

        public override void EndOfFreeSpinListerner()
        {
            _listeners.Add(new Slot106EndOfFreeSpinListener(_screenFactory, _cancellationToken,  _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator){PopupConfig = EndOfFreeSpinConfig});
        }
    }
}
