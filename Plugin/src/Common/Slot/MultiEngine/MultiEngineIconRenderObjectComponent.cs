/*
 * Creates one icon render object per reel set and attaches each under that set's own indexed scene
 * objects. The list, in engine order, is stored on the environment for the other multi-engine
 * components.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using Evtero.SceneV2.Resource;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineIconRenderObjectComponent : IconRenderObjectComponent
	{
		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			var multiEnvironment = (MultiEngineMachineEnvironment) environment;
			// The slot params are also where EnginesCount comes from, so list index i matches
			// engine i.
			int configCount = multiEnvironment.MultiSlotParams.Params.Count;
			List<IReelsIconsObject> renderObjects = new List<IReelsIconsObject>(configCount);

			for (int i = 0; i < configCount; i++)
			{
				// Each set's icons are attached under scene objects named with its index, such as
				// "slot_start_0" and "icons_holder_0".
				renderObjects.Add(
					MultiEngineUtils.AppendIconsSceneObject(multiEnvironment.SlotScene,
						CreateIconRenderObject,
						"slot_start_{0}",
						"icons_holder_{0}", i));
			}

			multiEnvironment.MultiIconRenderObjects = renderObjects;
		}

		/// <summary>
		/// The index is unused; every set gets its own new IconsSceneObject for the same game.
		/// </summary>
		IconsSceneObject CreateIconRenderObject(int index)
		{
			return new IconsSceneObject(MachineEnvironment.Game);
		}
	}
}
