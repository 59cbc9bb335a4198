/*
 * Supplies Slot 82 versions of the stacked animation and the addition animation. After base
 * initialisation it unhooks OnSlotStop from the reels game. The addition animation also lets icons
 * 3 to 6 match 13 to 16 in either direction.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Plugin.Common.Slot.Components.Stack;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot82
{
	internal class Slot82StackedAnimationComponent : StackedAnimationComponent
	{
		protected override StackedAnimation CreateStackedAnimation(Game game, IContentManager manager, SceneBuilder sceneBuilder, SceneObject placeholder, Size slotSize, Vector2D iconBounds)
		{
			return new Slot82StackedAnimation(game, manager, sceneBuilder, placeholder, slotSize, iconBounds);
		}

		protected override StackedAdditionAnim CreateStackedAdditionAnimation(ReelEngine reelsEngine, List<int> wilds)
		{
			return new Slot82StackedAdditionAnim(reelsEngine, wilds);
		}

		public override void Initialize()
		{
			base.Initialize();

			// With no context or reels game there is nothing to unhook.
			if (_loadContext == null || _loadContext.ReelsGame == null)
			{
				return;
			}

			//Перестаём подписываться на событие о том, что остановка анимации сетки окончательна 
			//(будем слушать только событие из FSM, что игрок уже нажал на кнопку)
			_loadContext.ReelsGame.OnSlotStop -= OnSlotStop;
		}
	}

	public class Slot82StackedAdditionAnim : StackedAdditionAnim
	{
		private Dictionary<int, int> STACKED_ICONS = new Dictionary<int, int>()
		{
			{ 3, 13 },
			{ 4, 14 },
			{ 5, 15 },
			{ 6, 16 },
		};

		public Slot82StackedAdditionAnim(ReelEngine reelsEngine, List<int> wilds)
			: base(reelsEngine, wilds)
		{
		}

		protected override bool IsAnimatedIcon(int icon, int stackedIcon)
		{
			if (base.IsAnimatedIcon(icon, stackedIcon))
			{
				return true;
			}

			// For example, stackedIcon 4 matches icon 14, and stackedIcon 14 matches icon 4
			// through the reverse lookup. Any icon outside both sets gives false unless the base
			// already accepted it.
			if (STACKED_ICONS.ContainsKey(stackedIcon))
			{
				return icon == STACKED_ICONS[stackedIcon];
			}

			if (STACKED_ICONS.ContainsValue(stackedIcon))
			{
				return icon == STACKED_ICONS.FirstOrDefault(x => x.Value == stackedIcon).Key;
			}

			return false;
		}
	}
}
