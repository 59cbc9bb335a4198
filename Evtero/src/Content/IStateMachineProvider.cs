using Evtero.SceneV2.Resource;

namespace Evtero.Content
{
	/// <summary>
	/// Reads the state machine of one stream.
	/// </summary>
	public interface IStateMachineProvider
	{
		StateMachineResource GetStateMachineResource();
	}
}
