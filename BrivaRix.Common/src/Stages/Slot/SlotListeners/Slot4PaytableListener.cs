/*
 * Paytable listener for slot 4. It keeps the base listener's behavior and changes only how the
 * paytable popup is created, asking the screen factory for a paytable with locks.
 */
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine.BaseGame;
using Slots.Common;
using System.Threading.Tasks;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
    internal class Slot4PaytableListener : PaytableListener
    {
        public Slot4PaytableListener(ScreenFactory screenFactory,
            CancellationToken cancellationToken,
            IViewContext screen,
            System.Action onShow,
            GraphicsSlotGame<BaseReelsGame> currentSlot,
            IComponentManager componentManager,
            IEventAggregator eventAggregator)
            : base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
        {
        }

        #region Overrides of PaytableListener

        protected override Task<Paytable> CreatePaytable()
        {
            // Needs _currentSlot and its line model to be set. It passes the slot's available line
            // count together with the line model's total line count.
            return _screenFactory.PaytableWithLocks(_currentSlot.SlotContentManager, _currentSlot.AvailableLineCount, _currentSlot.LineModel.LineCount);
        }

        #endregion
    }
}
