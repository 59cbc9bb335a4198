/*
 * Menu tooltip that opens in one of two states, depending on whether the inbox is enabled, and
 * closes with a single close state.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Utils;
using Slots.Common.Events;
using static Slots.Common.Events.TooltipEvents;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Utils;

namespace BrivaRix.Common.Screens.Tooltips
{
	public class MenuTooltip : Tooltip
	{
		bool _inboxEnabled;

		private static class MenuState
		{
			internal static readonly FastString Closed = FastString.Make("hide_menu");
			internal static readonly FastString Open = FastString.Make("show_inbox_off");
			internal static readonly FastString OpenInbox = FastString.Make("show");
		}

		public MenuTooltip(IEventAggregator eventAggregator, SceneObject sceneObject, SceneObject parentScene, List<SceneObject> components)
			: base(TooltipType.Menu, eventAggregator, sceneObject, parentScene)
		{
		}

		public override void Show()
		{
			base.Show();
			// The inbox flag is read only here, so Update has to be called before Show. Changing
			// the flag while the tooltip is shown does not post the state again.
			_sceneObject.PostStateMachineEvent(_inboxEnabled ? MenuState.OpenInbox : MenuState.Open);
		}
		public override void Hide()
		{
			base.Hide();
			_sceneObject.PostStateMachineEvent(MenuState.Closed);
		}

		public void Update(bool isInboxEnabled)
		{
			_inboxEnabled = isInboxEnabled;
		}
	}
}
