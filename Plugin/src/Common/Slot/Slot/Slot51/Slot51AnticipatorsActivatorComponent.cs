/*
 * Builds the reel anticipation effects when the machine environment is processed. For each
 * anticipation icon it gathers one video object and one particle object per reel column from the
 * slot scene, registers them with the tickable so they update, and wraps them in a composite
 * activator that drives both sets together. The resulting list goes into the environment.
 */
using System.Collections.Generic;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot51
{
	class Slot51AnticipatorsActivatorComponent : AnticipatorsActivatorComponent
	{
		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			environment.AnticipatorActivator = CreateAnticipatorActivator(_slotScene, _tickable, _anticipationIcons, _slotColumns);
		}

		private IList<IReelAnimationActivator> CreateAnticipatorActivator(SceneObject scene, TickableObject tickable, int[] anticipationIcons, int slotColumns)
		{
			// The list gets one composite activator per entry of anticipationIcons, in the same
			// order, so index k matches anticipationIcons[k].
			var activators = new List<IReelAnimationActivator>();
			var count = anticipationIcons.Length;
			for (var i = 0; i < count; ++i)
			{
				var sceneEffectsIdleSkins = new SceneObject[slotColumns];
				var sceneEffectsIdleParticles = new SceneObject[slotColumns];

				for (var j = 0; j < slotColumns; ++j)
				{
					// The lookup names take the column index and a fixed 0. For column 2 this
					// searches "reel_2_anticipation_0_video" and "reel_2_anticipation_0".
					sceneEffectsIdleSkins[j] = scene.BFSearch<SceneObject>(string.Format("reel_{0}_anticipation_{1}_video", j, 0));
					sceneEffectsIdleParticles[j] = scene.BFSearch<SceneObject>(string.Format("reel_{0}_anticipation_{1}", j, 0));
					tickable.AddChild(sceneEffectsIdleSkins[j]);
					tickable.AddChild(sceneEffectsIdleParticles[j]);
				}
				var activator1 = new AnticipatorActivator(sceneEffectsIdleSkins);
				var activator2 = new AnticipatorActivator(sceneEffectsIdleParticles);
				activators.Add(new CompositeReelAnimationActivator(new IReelAnimationActivator[] {activator1, activator2}));
			}
			return activators;
		}
	}
}
