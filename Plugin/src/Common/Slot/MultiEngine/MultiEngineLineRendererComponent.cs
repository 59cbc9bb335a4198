/*
 * Creates one line renderer per engine, each attached under the scene object whose name is the
 * holder name plus "_" and the engine index, so engine 2 uses the holder name followed by "_2".
 * The list goes to MultiLinesRenderObjects, and engine 0's renderer fills the single
 * LineRenderObject slot; the base method is not called.
 */
using System.Collections.Generic;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineLineRendererComponent : LineRendererComponent
	{
		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			var multiEnvironment = (MultiEngineMachineEnvironment) environment;

			var objects = new List<IReelsLinesObject>(multiEnvironment.EnginesCount); 

			var resourceConvention = environment.SlotParams.ResourceConvention;

			for (int i = 0; i < multiEnvironment.EnginesCount; i++)
			{
				var lineRenderer = new LinesSceneObject(environment.Game,
					environment.ContentManager,
					resourceConvention.LineTexture);

				environment.SlotScene.BFSearch<SceneObject>(resourceConvention.LinesHolderName + "_" + i).AddChild(lineRenderer);

				objects.Add(lineRenderer);
			}

			multiEnvironment.MultiLinesRenderObjects = objects;
			
			environment.LineRenderObject = objects[0];
		}
	}
}
