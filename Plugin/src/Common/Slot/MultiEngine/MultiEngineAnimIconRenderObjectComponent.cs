/*
 * Builds one icon holder per entry in the multi-slot parameters and publishes the list on the
 * multi-engine environment. Each holder is added through MultiEngineUtils with name templates that
 * take the engine index. The environment passed in must be a MultiEngineMachineEnvironment, or the
 * cast throws.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineAnimIconRenderObjectComponent : AnimRenderObjectComponent
	{
		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			var multiEnvironment = (MultiEngineMachineEnvironment)environment;

			var count = multiEnvironment.MultiSlotParams.Params.Count;
			var icons = new List<IReelsIconsObject>(count);
			for (var i = 0; i < count; i++)
				icons.Add(
					MultiEngineUtils.AppendIconsSceneObject(
						MachineEnvironment.SlotScene,
						CreateIconRenderObject,
						"slot_start_{0}",
						"anim_icons_holder_{0}",
						i));

			multiEnvironment.MultiAnimIconRenderObjects = icons;
		}

		/// <summary>
		/// The index is ignored, so every holder gets a fresh IconsSceneObject built for the same
		/// game.
		/// </summary>
		private IconsSceneObject CreateIconRenderObject(int index)
		{
			return new IconsSceneObject(MachineEnvironment.Game);
		}
	}
}
