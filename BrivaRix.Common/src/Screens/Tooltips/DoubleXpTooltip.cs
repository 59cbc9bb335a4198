/*
 * Info tooltip showing the XP to the next level, the level, three bonus amounts and, while double
 * XP is on, the time left in that mode. Initialize must run first, because it finds the text
 * objects that every other method writes to. Update fills in the texts. UpdateVisibility then
 * picks a layout state from how wide the rendered numbers are and from whether double XP is
 * active.
 */
using System;
using System.Linq;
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
	public class DoubleXpTooltip : Tooltip
	{
		private TextSceneObject _xp;
		private TextSceneObject _level;

		private TextSceneObject _levelUpBonus;
		private TextSceneObject _dailyBonus;
		private TextSceneObject _freeCoins;

		private TextSceneObject _xpMode;

		private static class InfoState
		{
			internal static readonly FastString Closed = FastString.Make("hide");

			internal static readonly FastString Little = FastString.Make("little");
			internal static readonly FastString LittleDoubleXp = FastString.Make("little_double_on");

			internal static readonly FastString Medium = FastString.Make("medium");
			internal static readonly FastString MediumDoubleXp = FastString.Make("medium_double_on");

			internal static readonly FastString Long = FastString.Make("long");
			internal static readonly FastString LongDoubleXp = FastString.Make("long_double_on");
		}

		public DoubleXpTooltip(IEventAggregator eventAggregator, SceneObject sceneObject, SceneObject parentScene)
			: base(TooltipType.DoubleXpInfo, eventAggregator, sceneObject, parentScene)
		{
		}

		public override void Show()
		{
			base.Show();
			// This calls the parameterless base Update, which is empty, so Show posts no open
			// state itself; the layout state comes from UpdateVisibility.
			Update();
		}

		public override void Hide()
		{
			base.Hide();
			_sceneObject.PostStateMachineEvent(InfoState.Closed);
		}

		public void Update(double pointsToNextLevel, int level,
			long levelUpBonus, int dailyBonus, double freeCoins, TimeSpan dxpTimeToEnd, bool isDoubleXpOn)
		{
			// Xp
			var wrappedPointsToNextLevel = pointsToNextLevel;
			// Negative remaining points are clamped, so -250 shows as "0 XP".
			if (wrappedPointsToNextLevel < 0)
				wrappedPointsToNextLevel = 0;

			_xp.Text = wrappedPointsToNextLevel.ToCommaSeparatedString() + " XP";

			// Level	
			_level.Text = "LEVEL " + level.ToCommaSeparatedString();

			//bonuses
			_levelUpBonus.Text = levelUpBonus.ToCommaSeparatedString();
			_dailyBonus.Text = dailyBonus.ToCommaSeparatedString();
			_freeCoins.Text = freeCoins.ToCommaSeparatedString();

			// When double XP is off, the mode text is left as it was.
			if (isDoubleXpOn)
			{
				UpdateDoubleXpTime(dxpTimeToEnd);
			}
		}

		public void UpdateVisibility(bool isDoubleXpActivated)
		{
			// A layout is chosen only while the tooltip is shown.
			if (!IsShown)
			{
				return;
			}

			// The widest of the XP text and the three bonus texts decides the layout; the level
			// text is not measured.
			var maxWidth = new double[]
			{
				_xp.TextLineRenderer.TextBounds.Width,
				_levelUpBonus.TextLineRenderer.TextBounds.Width,
				_dailyBonus.TextLineRenderer.TextBounds.Width,
				_freeCoins.TextLineRenderer.TextBounds.Width
			}.Max() * 1136.0 / 1136.0;

			// Example: a widest text of 95 gives little with double XP off, but medium_double_on
			// with it on. A widest text of 170 gives long or long_double_on.
			if (maxWidth < 110 && !isDoubleXpActivated)
			{
				_sceneObject.PostStateMachineEvent(InfoState.Little);
				return;
			}

			if (maxWidth < 160)
			{
				FastString state = isDoubleXpActivated
					? InfoState.MediumDoubleXp
					: InfoState.Medium;
				_sceneObject.PostStateMachineEvent(state);
				return;
			}

			FastString s = isDoubleXpActivated
				? InfoState.LongDoubleXp
				: InfoState.Long;

			_sceneObject.PostStateMachineEvent(s);
		}

		private void UpdateDoubleXpTime(TimeSpan doubleXpTimeToEnd)
		{
			if (doubleXpTimeToEnd.Ticks > 0)
			{
				// hh shows only the hours part of the TimeSpan, so 1 day, 2 hours and 5 seconds
				// shows as 02:00:05. Zero or negative time clears the text.
				_xpMode.Text = string.Format("DOUBLE XP MODE ENDS IN {0:hh\\:mm\\:ss}", doubleXpTimeToEnd);
			}
			else
			{
				_xpMode.Text = string.Empty;
			}
		}

		public override void Initialize()
		{
			_xp = _sceneObject.FindById<TextSceneObject>((FastString)"XP");
			_level = _sceneObject.FindById<TextSceneObject>((FastString)"Level");

			_levelUpBonus = _sceneObject.FindById<TextSceneObject>((FastString)"LevelupBonus");
			_dailyBonus = _sceneObject.FindById<TextSceneObject>((FastString)"DailyBonus");
			_freeCoins = _sceneObject.FindById<TextSceneObject>((FastString)"FreeCoins");

			_xpMode = _sceneObject.FindById<TextSceneObject>((FastString)"XpModeText");
		}
	}
}
