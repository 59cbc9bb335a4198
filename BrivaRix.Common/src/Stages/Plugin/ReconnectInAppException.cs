/*
 * Subclasses OperationCanceledException, so any handler catching cancellation also catches this.
 */
namespace BrivaRix.Common.Stages.Plugin
{
	public class ReconnectInAppException : System.OperationCanceledException
	{
	}
}
