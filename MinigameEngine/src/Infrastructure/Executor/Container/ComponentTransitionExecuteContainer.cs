/*
 * Moves a scene element under another element. Both ids are looked up when the returned action
 * runs, not when it is built, so the step sees elements that earlier steps added.
 */
using System;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// Moves an element from where it is to under the target element.
	/// </summary>
	class ComponentTransitionExecuteContainer : TargetExecuteContainer
	{
		public ComponentTransitionExecuteContainer()
			: base(ExecuteType.ComponentTransition)
		{
		}

		protected override Action GetAction(SceneObject scene, string elementId, string targetId, MessageContext context)
		{
			return () =>
			{
				SceneObject el = scene.FindByUniqueId(elementId);
				SceneObject target = scene.FindByUniqueId(targetId);
				// When either id finds nothing, the step does nothing. An element already under
				// the target is not removed and added again.
				if (el == null || target == null || el.Parent == target)
				{
					return;
				}
				el.RemoveFromParent();
				target.AddChild(el);
			};
		}
	}
}
