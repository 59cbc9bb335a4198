/*
 * Platform hook that authenticates a client and returns the access token the request manager
 * stores.
 */
using System.Threading.Tasks;

namespace Lanmeza.Common.Infrastructure
{
	public interface IAppToLanmezaCommunicator
	{
		Task<string> AuthenticateAsync(LanmezaClient lanmezaClient);
		string ApplicationIdentifier { get; }
	}
}
