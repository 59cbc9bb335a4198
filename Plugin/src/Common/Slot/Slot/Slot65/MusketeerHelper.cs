/*
 * Holds the Slot65 icon IDs and scene names shared by the musketeer, curtain and response code.
 * Its helpers reach a musketeer's container inside a holder, fetch one of its state entry actions,
 * and collect the reel cells that fall in an ID range.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using Evtero.Actions;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot65
{
	public class IconInfo
	{
		public int ReelIndex;
		public int LineIndex;
		public int Id;
	}

	public static class MusketeerHelper
	{
		public const int SUBSTITUTE_ICON_ID = 20;
		public const int STICKY_ICON_ID = 13;
		public const int CURTAIN_ICON_ID = 14;

		public const int REGULAR_ICON_START_ID = 8;
		public const int REGULAR_ICON_END_ID = 12;

		public const int SHOT_PERIOD = 3;

		public static readonly FastString MUSKETEER_HOLDER_NAME = FastString.Make("musketeer_holder");
		public static readonly FastString CURTAIN_HOLDER_NAME = FastString.Make("blind_holder");

		public static readonly FastString ANIM_STATE_NAME = FastString.Make("anim");
		public static readonly FastString ANIM1_STATE_NAME = FastString.Make("anim_1");
		public static readonly FastString CURTAIN_DOWN_STATE_NAME = FastString.Make("blind_down");
		public static readonly FastString CURTAIN_UP_STATE_NAME = FastString.Make("blind_up");

		public static readonly FastString SHOW_STATE_NAME = FastString.Make("show");
		public static readonly FastString EMPTY_STATE_NAME = FastString.Make("");
		public static readonly FastString DEFAULT_STATE_NAME = FastString.Make("default");
		public static readonly FastString SPEAK_STATE_NAME = FastString.Make("speak");

		public static readonly FastString CONTAINER_NAME = FastString.Make("conteiner");
		public static readonly FastString SPEAK_SOUND_NAME = FastString.Make("speak_sound");

		/// <summary>
		/// Looks only at the holder's first component, which AddMusketeer fills with the loaded
		/// musketeer. Returns null if the holder is null or empty, or if that component is not a
		/// SceneObject.
		/// </summary>
		public static SceneObject GetMusketeer(this SceneObject holder)
		{
			if (holder == null || holder.Components.All.Count == 0)
			{
				return null;
			}

			var sceneObject = holder.Components.All[0] as SceneObject;
			if (sceneObject == null)
			{
				return null;
			}

			return sceneObject.FindById<SceneObject>(CONTAINER_NAME);
		}

		/// <summary>
		/// Never returns null: a missing musketeer, state machine or state yields an EmptyAction,
		/// so callers can place the result in sequences without checking it.
		/// </summary>
		public static AbstractIntervalAction GetMusketeerAnim(SceneObject holder, FastString stateName)
		{
			var musketeer = GetMusketeer(holder);
			if (musketeer == null || musketeer.StateMachine == null)
			{
				return new EmptyAction();
			}

			var state = musketeer.StateMachine.FindStateById(stateName);
			if (state != null)
			{
				return state.EnterAction;
			}

			return new EmptyAction();
		}

		/// <summary>
		/// Both bounds are inclusive, so with 13 and 14 a cell holding 13 or 14 is kept. The outer
		/// list index goes to LineIndex and the inner index goes to ReelIndex.
		/// </summary>
		public static List<IconInfo> GetWildList(List<List<int>> viewReels, int minID, int maxID)
		{
			var result = new List<IconInfo>();

			for (var i = 0; i < viewReels.Count; i++)
			{
				for (var j = 0; j < viewReels[i].Count; j++)
				{
					var value = viewReels[i][j];
					if (value >= minID && value <= maxID)
					{
						result.Add(new IconInfo { ReelIndex = j, LineIndex = i, Id = value });
					}
				}
			}

			return result;
		}
	}
}
