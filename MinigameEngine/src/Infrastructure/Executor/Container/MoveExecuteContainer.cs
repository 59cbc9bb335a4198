/*
 * Moves each target element toward the element named by its paired end id, over the configured
 * duration, with speed shaping the easing. One executor is yielded per target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using Evtero.Scene;
using Evtero.Actions;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	public class MoveExecuteContainer : StartEndExecuteContainer
	{
		public MoveExecuteContainer()
			: base(ExecuteType.MoveElementAction)
		{
		}

		protected override IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, List<string> elements, MessageContext context)
		{
			// The start element is evaluated once and shared by all targets; without a start value
			// each element starts from itself.
			SceneObject startElement = string.IsNullOrEmpty(StartValue) ? null : scene.FindByUniqueId(context.EvalAsString(StartValue));
			var endValues = context.EvalAsEnumerable<string>(EndValue).ToList();
			for (int i = 0; i < elements.Count; i++)
			{
				string endId = endValues.GetValueByIndex(i);
				SceneObject endElement = scene.FindByUniqueId(endId);
				string id = elements[i];
				SceneObject el = scene.FindByUniqueId(id);
				if (el == null)
				{
					throw new ArgumentException(string.Format("There are no element with id: {0}", id));
				}

				var action = new MoveFromToObject(el, startElement ?? el, endElement)
				{
					TimeFunction = (t, min, max) => (float)Math.Pow(t, Speed)
				}.WithInterpolateFunction((a, b, c) => a + (b - a) * c);
				yield return CreateActionExecutor(action.WithDuration((float)ActionDuration), scene);
			}
		}
	}
}
