/*
 * Tooltip offering to unlock the deposit box. It shows a coin amount, sends a
 * DepositBoxBuyFromTooltipEvent when the unlock button is clicked, and hides itself after a fixed
 * wait once opened. Opening and closing are done by posting state-machine events to its scene
 * object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evtero;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Utils;
using Slots.Common.Events;
using static Slots.Common.Events.DepositBoxEvents;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Utils;

namespace BrivaRix.Common.Screens.Tooltips
{
	public class DepositBoxInitialTooltip : Tooltip
	{
		List<SceneObject> _components;
		TextSceneObject _coins;

		private static class DepositBoxInitialTooltipState
		{
			internal static readonly FastString Closed = FastString.Make("hide_tooltip_unlock");
			internal static readonly FastString Open = FastString.Make("show_tooltip_unlock");
		}

		public DepositBoxInitialTooltip(IEventAggregator eventAggregator, SceneObject sceneObject, SceneObject parentScene, List<SceneObject> components)
			: base(TooltipType.DepositBoxInitial, eventAggregator, sceneObject, parentScene)
		{
			_coins = _sceneObject.FindById<TextSceneObject>((FastString)"CoinsAmountTxt");

			_sceneObject.FindById<Evtero.SceneV2.Widgets.Button>((FastString)"UnlockBtn")
				.Clicked += () =>
				{
					_eventAggregator.SendMessage(new DepositBoxBuyFromTooltipEvent());
				};
		}

		/// <summary>
		/// Writes the coin amount with comma grouping into the text object found in the constructor
		/// or by Initialize.
		/// </summary>
		public void Update(double coins, double price)
		{
			_coins.Text = coins.ToCommaSeparatedString();
		}

		public override async void Show()
		{
			base.Show();
			_sceneObject.PostStateMachineEvent(DepositBoxInitialTooltipState.Open);
			// After the 5000 wait the tooltip hides itself, unless Dispose has set _isCanceled in
			// the meantime.
			await GameTimer.Wait(5000, new CancellationToken(), null);

			if (!_isCanceled)
				Hide();
		}

		public override void Hide()
		{
			base.Hide();
			_sceneObject.PostStateMachineEvent(DepositBoxInitialTooltipState.Closed);
		}

		public override void Initialize()
		{
			// When a components list is present, the coin text is looked up there instead,
			// replacing the one found in the constructor.
			if (_components != null)
				_coins = _components.Find(x => x.Id == (FastString)"CoinsAmountTxt") as TextSceneObject;
		}
	}
}
