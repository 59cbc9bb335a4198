/*
 * Component contract whose Run receives a boolean awaiter.
 */
using ReelsEngine;

namespace Plugin.Common.Slot.Components
{
	public interface IRunnerComponent
	{
		void Run(Awaiter<bool> awaiter);
	}
}
