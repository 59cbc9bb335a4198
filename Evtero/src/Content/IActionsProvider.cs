using Evtero.SceneV2.Resource;

namespace Evtero.Content
{
	/// <summary>
	/// Reads the actions of one stream.
	/// </summary>
	public interface IActionsProvider
	{
		ActionsResource GetActionsResource();
	}
}
