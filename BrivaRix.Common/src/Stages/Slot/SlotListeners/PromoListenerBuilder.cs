/*
 * Builds the listener set for promo slots on top of the state-machine builder. It replaces the
 * free-spin start, free-spin end and paytable popup configs with vertically centred, unshifted
 * ones that have stronger fades. It also registers a promo paytable listener and adds a random
 * multiplier promo listener.
 */
using System.Threading;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Panels;
using Evtero;
using Plugin.Common.Slot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Analytics.EventStreaming.Payments;
using Slots.Common.Helpers;
using Slots.Common.Payments;
using UniqueId = System.Int32;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
	internal class PromoListenerBuilder: GameStateMachineSlotListenersBuilder
    {
        public PromoListenerBuilder(ApplicationEventsAggregator applicationEventsAggregator, TopPanelControllerBase topPanelController, ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, IComponentManager componentManager, GraphicsSlotGame<BaseReelsGame> currentSlot, int gameSubTypeId, string name, System.Action raiseToTop, IEventAggregator eventAggregator)
            : base(applicationEventsAggregator, topPanelController, screenFactory, cancellationToken, screen, componentManager, currentSlot, gameSubTypeId, name, raiseToTop, eventAggregator)
        {
			// Both free-spin popups get identical settings: vertical centring, no horizontal
			// shift, and a fade of 0.7 instead of the 0.35 default.
			StartOfFreeSpinConfig = new PopupSlotConfig()
			{
				NeedCenterOverSlot = false,
				NeedCenterVertical = true,
				Fade = 0.7f
			};

			EndOfFreeSpinConfig = new PopupSlotConfig()
			{
				NeedCenterOverSlot = false,
				NeedCenterVertical = true,
				Fade = 0.7f
			};

			PaytableConfig = new PopupSlotConfig()
			{
				NeedCenterOverSlot = false,
				NeedCenterVertical = true,
				Fade = 0.8f
			};
		}

	    /// <summary>
	    /// Passes RaiseToTop as the paytable's show callback and applies PaytableConfig, whose 0.8
	    /// fade replaces the default.
	    /// </summary>
	    public override void PaytableListerner()
		{
			_listeners.Add(new PaytableWithPromoListener(_screenFactory, _cancellationToken, _screen, RaiseToTop, _currentSlot, _componentManager, _eventAggregator) { PopupConfig = PaytableConfig } );
		}

		/// <summary>
		/// Adds the random multiplier promo listener, passing it the game subtype id and name held
		/// by the builder.
		/// </summary>
		public override void BuildCustomListerners()
	    {
		    _listeners.Add(
			    new RandomMultiplierPromoListener(
				    _componentManager, 
				    _screenFactory, 
				    _screen, 
				    _cancellationToken, 
				    _currentSlot, 
				    _gameSubTypeId, 
				    _name, 
				    _eventAggregator));
	    }
	}
}
