/*
 * Makes the paytable listener switch to a promo scene once an EnablePromotion message is handled.
 * The inherited Handle calls the overridden CreatePaytable on every press, so the flag is read
 * each time a paytable opens, and a paytable already showing is not rebuilt.
 */
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Plugin.Common.Slot;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
	public class PaytableWithPromoListener: PaytableListener, IListener<EnablePromotion>
	{
		private const string PROMO_PAY_TABLE_SCENE_PATH = "slot/paytable/promo.object";

		/// <summary>
		/// Set once and never cleared, so every later paytable uses the promo variant.
		/// </summary>
		private bool _promotionEnabled;

		public PaytableWithPromoListener(ScreenFactory screenFactory, CancellationToken cancellationToken, IViewContext screen, System.Action onShow, GraphicsSlotGame<BaseReelsGame> currentSlot, IComponentManager componentManager, IEventAggregator eventAggregator)
			: base(screenFactory, cancellationToken, screen, onShow, currentSlot, componentManager, eventAggregator)
		{
			
		}

		protected override Task<Paytable> CreatePaytable()
		{
			// Until EnablePromotion arrives, the plain paytable is built.
			if(!_promotionEnabled)
				return base.CreatePaytable();

			// This path does not call base.CreatePaytable; the content manager and the fixed promo
			// scene path go to PaytableWithPromo.
			return _screenFactory.PaytableWithPromo(_currentSlot.SlotContentManager, PROMO_PAY_TABLE_SCENE_PATH);
		}

		public void Handle(EnablePromotion message)
		{
			// A repeated EnablePromotion message changes nothing, since the flag only ever goes
			// from false to true.
			_promotionEnabled = true;
		}
	}
}
