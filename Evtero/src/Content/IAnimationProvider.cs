using Evtero.Scene.Resource;

namespace Evtero.Content
{
	/// <summary>
	/// Reads the animations of one stream.
	/// </summary>
	public interface IAnimationProvider
	{
		Animation[] GetAnimationResource();
	}
}
