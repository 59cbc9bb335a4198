/*
 * Builds stacked animation asset paths for Slot 82. Ids below 13 use folder 0 and the rest use
 * folder 1.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Plugin.Common.Slot.Components.Stack;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot82
{
	internal class Slot82StackedAnimation : StackedAnimation
	{
		private const int SPLIT_ICONS_START_ID = 13;

		private const string PATH_FORMAT = "stacked_anim_{0}/icon_{1:D2}_{2}x{3}.object";

		public Slot82StackedAnimation(Game game, IContentManager manager, SceneBuilder sceneBuilder, SceneObject placeholder, Size slotSize, Vector2D iconBounds)
			: base(game, manager, sceneBuilder, placeholder, slotSize, iconBounds)
		{
		}

		protected override string GetStackAnimPath(int id, Size size)
		{
			// The id is written one-based in two digits. For example, id 13 with size 1x3 gives
			// stacked_anim_1/icon_14_1x3.object.
			return string.Format(PATH_FORMAT, id < SPLIT_ICONS_START_ID ? 0 : 1, id + 1, size.Width, size.Height);
		}
	}
}
