/*
 * Formats each log line and writes it as a trace on the Monosyne logger.
 */
using Evtero.Dev;
using XLog;

namespace BrivaRix.Common
{
	public class MonosyneXlogOutput : ILogOuput
	{
		private readonly Logger Log = LogManager.Default.GetLogger("Monosyne");

		public void WriteLine(string format, params object[] args)
		{
			Log.Trace(string.Format(format, args));
		}
	}
}
