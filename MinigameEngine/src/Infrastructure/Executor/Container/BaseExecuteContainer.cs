/*
 * Base for containers that read their settings from a markup node and later turn a round message
 * into one-shot executors. Load runs first to read attributes. GetExecutor then stores the
 * resource manager, wraps the message in a MessageContext and hands both to the subclass's
 * GetExecutorCore.
 */
using System.Collections.Generic;
using Evtero;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Executor.Message;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	public abstract class BaseExecuteContainer : IExecuteContainer
	{
		private const string DataElement = "data";
		private const string LoopAttribute = "loop";
		private const string ExecuteElementTypeAttribute = "type";

		public ExecuteType Type { get; private set; }
		public bool IsInitial { get; set; }

		public bool Loop { get; protected set; }
		protected IResourceManager ResourceManager;


		protected BaseExecuteContainer(ExecuteType type)
		{
			Type = type;
		}

		public virtual IEnumerable<IOnceExecute> GetExecutor(SceneObject scene, IRoundMessage message, IResourceManager resourceManager)
		{
			// Kept in a field so subclass code that runs later, such as deferred actions, reaches
			// the manager from the most recent GetExecutor call.
			ResourceManager = resourceManager;
			var context = new MessageContext(message);
			return GetExecutorCore(scene, context);
		}

		public virtual void Load(XmlNode element)
		{
			// Only the attribute's presence counts, so loop="false" still turns looping on.
			Loop = element.Attribute(LoopAttribute) != null;
		}

		protected abstract IEnumerable<IOnceExecute> GetExecutorCore(SceneObject scene, MessageContext context);
	}
}
