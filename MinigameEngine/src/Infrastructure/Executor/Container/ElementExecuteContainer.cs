/*
 * Adds a list of target element ids to the container chain. The elementId attribute is read on
 * Load, and at run time it is evaluated against the message into a list that the typed
 * GetExecutorCore overload receives.
 */
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using Evtero.Scene;
using Evtero;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	public abstract class ElementExecuteContainer : BaseExecuteContainer
	{
		private const string ElementIdAttribute = "elementId";
		public string ElementId;

		protected abstract IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, List<string> elements, MessageContext context);

		protected ElementExecuteContainer(ExecuteType type)
			: base(type)
		{
		}

		protected override IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, MessageContext context)
		{
			// Subclasses pair their other evaluated lists with this one by index.
			var elements = context.EvalAsEnumerable<string>(ElementId).ToList();
			return GetExecutorCore(scene, elements, context);
		}

		public override void Load(XmlNode element)
		{
			base.Load(element);
			ElementId = element.GetAttributeAsString(ElementIdAttribute);
		}
	}
}
