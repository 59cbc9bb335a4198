/*
 * Adds the tiger slot's sound timing to the regular line animation by overriding
 * GetStartLineSoundAction. It stops the spin-start sound and plays the win sound outside free
 * spins. It then walks the animation items after the first, playing each item's icon sound for the
 * length of its longest animation. The tiger icon is handled differently: its first item only
 * waits, and the tiger sound plays only on later tiger items.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using Plugin.Common.Slot.Renvatra;
using Color = Evtero.Color;
using LineActions = ReelsEngine.BaseGame.ActionPlans.Line;
using Sounds = ReelsEngine.BaseGame.ActionPlans.Sounds;
using ReelsEngine.Lines;

namespace Plugin.Common.Slot.Slot.Slot70
{
	public class TigerActionPlanBuilder : NoWinLinesActionPlanBuilder
	{
		/// <summary>
		/// Icon id compared with the DrawableIndex of batched icons and with each item's lead icon.
		/// </summary>
		private const int TIGER_ICON_INDEX = 3;

		public TigerActionPlanBuilder(
			ReelEngine engine,
			ILineModel lineModel,
			IReelsLinesObject lineRenderer,
			FastString animationName,
			IList<IReelAnimationActivator> anticipatorActivator,
			IReelAnimationActivator wildActivator,
			IReelAnimationActivator featureActivator,
			List<IconDescr> wildIcons,
			IWildEnumerator wildEnumerator,
			SlotStateListener slotState,
			IReelSoundModel regularSpinSoundModel,
			IReelSoundModel freeSpinSoundModel,
			List<int> iconsToExcludeLinesRegular,
			List<int> iconsToExcludeLinesFree,
			List<int> iconsToExcludeAnimRegular,
			List<int> iconsToExcludeAnimFree) : base(engine, lineModel, lineRenderer, animationName,
			anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, 
			regularSpinSoundModel, freeSpinSoundModel, slotState,
			iconsToExcludeLinesRegular, iconsToExcludeLinesFree, iconsToExcludeAnimRegular, iconsToExcludeAnimFree)
		{
		}

		protected override AbstractIntervalAction GetStartLineSoundAction(AnimationLinesData data,
			ISpinConfig config, IReelSoundModel sounds)
		{
			var actions = new List<AbstractIntervalAction>();
			// A blink built with no target is used only to read its duration.
			var duration = LineActions.Blink(null, config.BlinkDuration, config.BlinkIterations).Duration;
			actions.Add(Sounds.Stop(sounds.GetStartSpinSound()));
			
			if (!_slotState.IsFreeSpins)
			{
				actions.Add(Sounds.Play(sounds.GetWinSound()));
			}
			bool start = false;
			// When no batch holds the tiger icon, the win sound is stopped after one blink length, before
			// any symbol sounds. Otherwise it is not stopped here.
			var winTigerIcon = data.Select(a => a.IconsBatch).FirstOrDefault(i => i.Any(c => c.DrawableIndex == TIGER_ICON_INDEX));
			if (winTigerIcon == null)
			{
				actions.Add(ActionPlans.Delay(duration));
				actions.Add(Sounds.Stop(sounds.GetWinSound()));
			}

			// Index 0 is the empty leading item built by BuildRegularLineAnimation.
			for (int i = 1; i < data.Count; i++)
			{
				if (data[i].IconsBatch.Count == 0) continue;
				// Becomes the longest animationName action among the item's animated icons; icons
				// without that action add nothing, so it can stay 0.
				float durationAnim = 0;
				foreach (var icon in data[i].IconsBatch)
				{
					if (icon.IsAnimated)
					{
						var iconObj = engine.IconModel.Icon(icon.DrawableIndex, true, 0);
						AbstractIntervalAction action;
						if (iconObj != null && iconObj.Actions.TryGetValue(animationName, out action) && action.Duration > durationAnim)
						{
							durationAnim = action.Duration;
						}
					}
				}

				var iconsIndexes = data[i].IconsBatch.Select(p => p.DrawableIndex).Except(WildIcons.Select(t => t.IconIndex)).ToList();
				// The lead icon is the first non-wild icon id; an all-wild item falls back to its
				// first icon.
				int iconIndex = iconsIndexes.Count > 0 ? iconsIndexes[0] : data[i].IconsBatch[0].DrawableIndex;
				// The first tiger-led item only delays, without a sound; later tiger-led items
				// play the tiger sound.
				if (iconIndex == TIGER_ICON_INDEX)
				{
					if (start)
					{
						AddSoundToPlay(iconIndex, actions, durationAnim);
					}
					else
					{
						start = true;
						actions.Add(winTigerIcon != null
							? ActionPlans.Delay(durationAnim)
							: ActionPlans.Delay(duration));
					}
				}
				else
				{
					AddSoundToPlay(iconIndex, actions, durationAnim);
				}
			}

			if (actions.Count > 0)
			{
				return new SequenceAction(actions);
			}
			return new EmptyAction();
		}

		/// <summary>
		/// Plays the icon's sound, waits the given time and then stops it, so each item's sound
		/// spans its animation.
		/// </summary>
		private void AddSoundToPlay(int indexSound, List<AbstractIntervalAction> actions, float durationAnim)
		{
			var sound = engine.IconModel.GetIconSound(indexSound);
			actions.Add(Sounds.Play(sound));
			actions.Add(ActionPlans.Delay(durationAnim));
			actions.Add(Sounds.Stop(sound));
		}
	}
}
