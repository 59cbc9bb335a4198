/*
 * Builds one counting action that animates numeric text on every text label matching the target
 * ids. It counts from an optional start value to an end value over the configured duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using Evtero.Actions;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	class CounterTextExecuteContainer : StartEndExecuteContainer
	{
		public CounterTextExecuteContainer()
			: base(ExecuteType.IncrementAction)
		{
		}

		protected override IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, List<string> elements, MessageContext context)
		{
			bool hasStartValue = !string.IsNullOrEmpty(StartValue);
			long startValue = hasStartValue ? Convert.ToInt64(context.Eval(StartValue)) : 0;
			long endValue = Convert.ToInt64(context.Eval(EndValue));
			// Without a start value the start counts as 0 and the action always runs. With a start
			// value, a start not below the end yields nothing, for example start 10 and end 5.
			if (startValue >= endValue && hasStartValue)
			{
				yield break;
			}

			var sceneElements = new List<BaseTextLabel>();
			foreach (var id in elements)
			{
				sceneElements.AddRange(scene.FindAllByUniqueId(id).OfType<BaseTextLabel>());
			}

			// One action covers all the gathered labels; without a start value the constructor
			// overload without a start is used.
			CounterDigitAction action = hasStartValue ?
				new CounterDigitAction(sceneElements, strartValue: startValue, endValue: endValue, duration: (float)ActionDuration) :
				new CounterDigitAction(sceneElements, endValue: endValue, duration: (float)ActionDuration);
			yield return CreateActionExecutor(action, scene);
		}
	}
}
