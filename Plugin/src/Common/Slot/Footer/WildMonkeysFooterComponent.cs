/*
 * Builds a WildMonkeysFooter as the slot footer and, after the base Initialize, hands it the base
 * class's _gameStateMachine. Initialize depends on CreateFooter having run first, since that is
 * the only place _wildMonkeysFooter is set.
 */
using XLog;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

using Plugin.GameControls;

using Slots.Common;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot80;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Footer.SpinButtons;
using Plugin.Common.Slot.Events;

namespace Plugin.Common.Slot.Footer
{
	class WildMonkeysFooterComponent: FooterWithGameStateMachine
	{
		private WildMonkeysFooter _wildMonkeysFooter;

		/// <summary>
		/// stepLines is passed straight to the base.
		/// </summary>
		public WildMonkeysFooterComponent(int stepLines)
			: base(stepLines)
		{

		}

		public override void Initialize()
		{
			base.Initialize();
			_wildMonkeysFooter.Initialize(_gameStateMachine);
		}

		protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
		{
			_wildMonkeysFooter = new WildMonkeysFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, context.EventAggregator);
			return _wildMonkeysFooter;
		}
	}
}
