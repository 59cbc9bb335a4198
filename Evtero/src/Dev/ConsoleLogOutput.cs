/*
 * Implements the ILogOuput interface by forwarding each format string and its arguments to
 * Console.WriteLine.
 */
using System;

namespace Evtero.Dev
{
	public class ConsoleLogOutput : ILogOuput
	{
		#region ILogOutput Members

		public void WriteLine (string format, params object[] args)
		{
			Console.WriteLine (format, args);
		}

		#endregion
	}
}
