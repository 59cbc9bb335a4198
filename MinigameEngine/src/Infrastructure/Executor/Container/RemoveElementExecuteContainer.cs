/*
 * Removes an element from under a target parent when the executor runs, then releases its
 * resources.
 */
using System;
using System.Linq;
using Evtero;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	class RemoveElementExecuteContainer : TargetExecuteContainer
    {
        public RemoveElementExecuteContainer()
            : base(ExecuteType.RemoveComponentAction)
        {
        }

        protected override Action GetAction(SceneObject scene, string removeElement, string targetId, MessageContext context)
        {
            // The lookups happen inside the deferred closure, so they see the scene as it is at
            // execution time, not at build time.
            return () =>
                {
					SceneObject parent = scene.FindByUniqueId(targetId);
					SceneObject el = parent.FindByUniqueId(removeElement);
					if (el == null)
					{
						return;
					}

					// A direct child is removed from the target; a deeper descendant is removed
					// from its own parent if that parent is a SceneObject.
					if (parent.Components.All.Contains(el))
                    {
						parent.RemoveSceneInUiThread(el);
                    }
                    else
                    {
						var parentComp = el.Parent as SceneObject;
                        if (parentComp != null)
                        {
							parentComp.RemoveSceneInUiThread(el);
                        }
                    }
					ResourceManager.Clear(el);
                };
        }
    }
}
