namespace Evtero.Dev
{
	/// <summary>
	/// Represents a generic means for outputting formatted lines of text.
	/// </summary>
	public interface ILogOuput
	{
		/// <summary>
		/// Write a line of text, recieving formatted arguments.
		/// </summary>
		/// <param name="format">Format.</param>
		/// <param name="args">Arguments.</param>
		void WriteLine (string format, params object[] args);
	}
}
