/*
 * Creates one reel engine per engine index and ties each engine's Active flag to the visibility of
 * its icon and animation render objects. ProcessEnvironment needs the environment to already hold
 * per-engine render objects, icon models, slot params and activity flags. It publishes the engines
 * as MultiReelEngines and leaves the single ReelEngine slot null.
 */
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineReelEngineComponent : BaseReelEngineComponent
	{
		private SceneObject[] _animRenderObjects;
		private SceneObject[] _iconsRenderObjects;
		private ReelEngine[] _engines;

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			var multiEnvironment = (MultiEngineMachineEnvironment) environment;
			var slotParams = multiEnvironment.MultiSlotParams;
			int enginesCount = multiEnvironment.EnginesCount;

			multiEnvironment.MultiReelsConfigs = slotParams.MultiReelConfigs;
			multiEnvironment.MultIconEnumerators = slotParams.MultIconEnumerators;

			_animRenderObjects = new SceneObject[enginesCount];
			_iconsRenderObjects = new SceneObject[enginesCount];
			_engines = new ReelEngine[enginesCount];

			for (int i = 0 ; i < enginesCount; i++)
			{
				// A for loop shares one variable across iterations, so without this copy every
				// ActiveChanged handler would read enginesCount.
				int index = i;
				_animRenderObjects[index] = multiEnvironment.MultiAnimIconRenderObjects[index] as SceneObject;
				_iconsRenderObjects[index] = multiEnvironment.MultiIconRenderObjects[index] as SceneObject;
				var reelEngine = CreateReelEngine(index, multiEnvironment);
				_engines[i] = reelEngine;
				reelEngine.ActiveChanged += updateable => ActiveChanged(index);
				// Subscribing before this assignment lets the visibility follow it if setting
				// Active raises ActiveChanged.
				reelEngine.Active = multiEnvironment.MultiResponseHolder.IsActiveEngines[i];
			}

			multiEnvironment.MultiReelEngines = new MultiReelEngines(_engines);

			environment.ReelEngine = null;
		}

		/// <summary>
		/// Render objects and engines share an index, so engine 2 toggles only the render objects
		/// at index 2.
		/// </summary>
		void ActiveChanged(int index)
		{
			_animRenderObjects[index].SetVisibility(_engines[index].Active);
			_iconsRenderObjects[index].SetVisibility(_engines[index].Active);
		}

		ReelEngine CreateReelEngine(int index, MultiEngineMachineEnvironment environment)
		{
			return new ReelEngine(
				environment.Game,
				environment.MultiIconRenderObjects[index],
				environment.MultiAnimIconRenderObjects[index],
				environment.MultiIconModels[index],
				environment.MultiReelsConfigs[index],
				environment.MultIconEnumerators[index]);
		}
	}
}
