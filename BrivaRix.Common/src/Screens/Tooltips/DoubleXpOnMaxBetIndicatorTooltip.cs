/*
 * Tooltip for the double XP on max bet indicator. It only adds open and close state-machine events
 * to the base tooltip's shown flag and its outside-tap hook.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using Slots.Common.Events;
using static Slots.Common.Events.TooltipEvents;
using static Slots.Common.Events.DepositBoxEvents;
using Slots.Common.Utils;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Utils;

namespace BrivaRix.Common.Screens.Tooltips
{
	public class DoubleXpOnMaxBetIndicatorTooltip : Tooltip
	{
		private static class TooltipStates
		{
			public static readonly FastString Closed = FastString.Make("hide_tooltip");
			public static readonly FastString Open = FastString.Make("show_tooltip");
		}

		public DoubleXpOnMaxBetIndicatorTooltip(IEventAggregator eventAggregator, SceneObject sceneObject, SceneObject parentScene)
			: base(TooltipType.DoubleXpOnMaxBet, eventAggregator, sceneObject, parentScene)
		{
		}

		public override void Show()
		{
			base.Show();
			// base.Show runs first, so the touch hook is in place before the open state is posted.
			_sceneObject.PostStateMachineEvent(TooltipStates.Open);
		}

		public override void Hide()
		{
			base.Hide();
			_sceneObject.PostStateMachineEvent(TooltipStates.Closed);
		}
	}
}
