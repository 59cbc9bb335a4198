/*
 * Contract that sends a scatter request for a chosen selection index and returns the
 * ScatterResponse asynchronously.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Threading.Tasks;

namespace Plugin.Common.Slot.Components.PopupsComponents
{
	public interface IScatterGameRequestor
	{
		Task<ScatterResponse> SendScatterRequestAsync(int selection);
	}
}
