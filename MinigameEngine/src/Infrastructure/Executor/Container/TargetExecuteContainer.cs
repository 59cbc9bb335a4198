/*
 * Pairs each element id with a target id by index and wraps the subclass's action for each pair in
 * a simple one-shot executor.
 */
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using Evtero;
using Evtero.Scene;
using System;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	public abstract class TargetExecuteContainer : ElementExecuteContainer
	{
		private const string TargetIdAttribute = "targetId";
		public string TargetId;

		protected abstract Action GetAction(SceneObject scene, string element, string targetId, MessageContext context);

		protected TargetExecuteContainer(ExecuteType type)
			: base(type)
		{
		}

		public override void Load(XmlNode element)
		{
			base.Load(element);
			TargetId = element.GetAttributeAsString(TargetIdAttribute);
		}

		protected override IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, List<string> elements, MessageContext context)
		{
			var targets = context.EvalAsEnumerable<string>(TargetId).ToList();
			// Only the first executor carries the container's initial flag: three elements with
			// IsInitial true give true, false, false.
			bool isInitial = IsInitial;
			for (int i = 0; i < elements.Count; i++)
			{
				string el = elements[i];
				string target = targets.GetValueByIndex(i);
				// GetAction is called during enumeration, so each action is built only as the
				// sequence is consumed.
				yield return new SimpleActionOnceExecute(GetAction(scene, el, target, context), isInitial);
				isInitial = false;
			}
		}
	}
}
