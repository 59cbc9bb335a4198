using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Entities;
using ReelsEngine.BaseGame;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Components.ProgressPanel
{
	/// <summary>
	/// Finds icons of a spin result. The result's view reels are rows of icons, and an icon index
	/// counts row by row (index 7 with 5 reels is reel 2 of row 1).
	/// </summary>
	internal static class ProgressPanelHelper
	{
		/// <summary>
		/// Starts the game's icon animation on the entity when the action runs.
		/// </summary>
		public static AbstractIntervalAction GetStartIconAction(GameEnvironment gameEnvironment, Entity entity)
		{
			return new FuncAction(() => gameEnvironment.ReelEngine.StartAnimation(entity, gameEnvironment.AnimationName));
		}

		public static AbstractIntervalAction StopIconAction(GameEnvironment gameEnvironment, Entity entity)
		{
			return new FuncAction(() => gameEnvironment.ReelEngine.StopAnimation(entity, gameEnvironment.AnimationName));
		}

		/// <summary>
		/// Stops the anticipation of every anticipated icon on its reels, as the reels' own stop
		/// does. A machine without anticipation config or activators has nothing to stop.
		/// </summary>
		public static void StopAnticipators(GameEnvironment gameEnvironment)
		{
			var machineEnvironment = gameEnvironment as MachineEnvironment;
			var config = machineEnvironment != null && machineEnvironment.GameConfig != null ? machineEnvironment.GameConfig.AnticipationConfig : null;
			var activators = gameEnvironment.AnticipatorActivator;
			if (config == null || activators == null)
				return;

			for (int k = 0; k < config.AnticipationIcons.Length && k < activators.Count; k++)
			{
				foreach (var reel in config.AnticipationReels[k])
				{
					activators[k].Stop(reel, k, -1, config.AnticipationIcons[k]);
				}
			}
		}

		/// <summary>
		/// The icons of one id, as the spin result's own lookup reads.
		/// </summary>
		public static List<IconIndex> FindIcons(this SpinResult spinResult, int icon)
		{
			return FindIcons(spinResult, x => x == icon);
		}

		public static List<IconIndex> FindIcons(SpinResult spinResult, List<int> icons)
		{
			return FindIcons(spinResult, icons.Contains);
		}

		/// <summary>
		/// The icons of the view reels that match, row by row.
		/// </summary>
		public static List<IconIndex> FindIcons(SpinResult spinResult, Func<int, bool> match)
		{
			var result = new List<IconIndex>();
			var rows = spinResult.viewReels;
			if (rows == null)
				return result;

			for (int line = 0; line < rows.Count; line++)
			{
				for (int reel = 0; reel < rows[line].Count; reel++)
				{
					int icon = rows[line][reel];
					if (match(icon))
						result.Add(new IconIndex(reel, line, icon));
				}
			}
			return result;
		}

		public static List<IconIndex> FindRestoredIcons(SpinResult spinResult, List<int> icons)
		{
			return FindRestoredIcons(spinResult, icons.Contains);
		}

		/// <summary>
		/// The icons the result names as restored; a null match takes them all.
		/// </summary>
		public static List<IconIndex> FindRestoredIcons(SpinResult spinResult, Func<int, bool> match)
		{
			var result = new List<IconIndex>();
			var rows = spinResult.viewReels;
			if (spinResult.restoredIconsIndexes == null || rows == null || rows.Count == 0)
				return result;

			int reelCount = rows[0].Count;
			foreach (int index in spinResult.restoredIconsIndexes)
			{
				int reel = index % reelCount;
				int line = index / reelCount;
				int icon = rows[line][reel];
				if (match == null || match(icon))
					result.Add(new IconIndex(reel, line, icon));
			}
			return result;
		}
	}
}
