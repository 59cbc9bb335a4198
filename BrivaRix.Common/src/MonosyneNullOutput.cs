/*
 * Log output sink that discards every line it is given.
 */
using Evtero.Dev;

namespace BrivaRix.Common
{
	public class MonosyneNullOutput : ILogOuput
	{
		public void WriteLine(string format, params object[] args)
		{
		}
	}
}
