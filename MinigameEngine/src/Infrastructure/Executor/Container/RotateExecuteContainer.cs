/*
 * Builds one rotation executor per listed scene element, each turning towards a single target
 * evaluated from EndValue over ActionDuration.
 */
using System;
using System.Collections.Generic;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using Evtero.Scene;
using Evtero.Actions;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// Rotates each listed element to match one end element shared by all of them.
	/// </summary>
	class RotateExecuteContainer : StartEndExecuteContainer
	{
		public RotateExecuteContainer()
			: base(ExecuteType.RotateElementAction)
		{
		}

		protected override IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, List<string> elements, MessageContext context)
		{
			// Evaluated once before the loop, so every element rotates towards the same target.
			SceneObject endElement = scene.FindByUniqueId(context.EvalAsString(EndValue));
			foreach (var id in elements)
			{
				SceneObject el = scene.FindByUniqueId(id);
				if (el == null)
				{
					// Executors are yielded lazily, so an unknown id throws only when enumeration
					// reaches it, after earlier executors were produced.
					throw new ArgumentException(string.Format("There are no element with id: {0}", id));
				}

				// Linear interpolation: a=0, b=90, c=0.5 gives 45.
				var action =
					new RotateToObject(el, endElement).WithInterpolateFunction((a, b, c) => a + (b - a) * c).WithDuration((float)ActionDuration);
				yield return CreateActionExecutor(action, scene);
			}
		}
	}
}
