using System;

namespace MinigameEngine.Infrastructure.Executor
{
	/// <summary>
	/// The end of a scripted run; Element is the name of the step list that ran.
	/// </summary>
	public class ExecuteArgs : EventArgs
	{
		public ExecuteArgs(object element)
		{
			Element = element;
		}

		public object Element { get; private set; }
	}
}
