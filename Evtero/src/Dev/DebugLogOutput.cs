/*
 * Implements the ILogOuput interface with a WriteLine that ignores its format and arguments and
 * writes nothing.
 */
namespace Evtero.Dev
{
	public class DebugLogOutput : ILogOuput
	{
		#region ILogOutput Members

		public void WriteLine (string format, params object[] args)
		{
		}

		#endregion
	}
}
