using System;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// Builds a scene from a scene file (the element id) and adds it under the target element.
	/// </summary>
	class AddElementExecuteContainer : TargetExecuteContainer
	{
		public AddElementExecuteContainer()
			: base(ExecuteType.AddComponentAction)
		{
		}

		protected override Action GetAction(SceneObject scene, string sceneFile, string targetId, MessageContext context)
		{
			return () =>
			{
				SceneObject parent = scene.FindByUniqueId(targetId) ?? scene;
				parent.AddChild(ResourceManager.LoadScene(sceneFile));
			};
		}
	}
}
