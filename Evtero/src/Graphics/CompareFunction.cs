/*
 * Comparison modes for depth or stencil style tests, from Never through Always.
 */
namespace Evtero.Graphics
{
	public enum CompareFunction
	{
		Never,
		Less,
		LessOrEqual,
		Greater,
		GreaterOrEqual,
		Equal,
		NotEqual,
		Always
	}
}
