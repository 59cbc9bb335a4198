using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// One entry of a script step, loaded from a data element; builds the executors that run it
	/// for a scene and a round message.
	/// </summary>
	public interface IExecuteContainer
	{
		ExecuteType Type { get; }

		bool IsInitial { get; set; }

		void Load(XmlNode element);

		IEnumerable<IOnceExecute> GetExecutor(SceneObject scene, IRoundMessage message, IResourceManager resourceManager);
	}
}
