using System.Collections;

namespace Evtero.Content
{
	/// <summary>
	/// Reads the effect descriptions of one stream, in order.
	/// </summary>
	public interface IEffectResourceProvider
	{
		IEnumerable GetEffectResource();
	}
}
