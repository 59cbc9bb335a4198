/*
 * Parameterless void delegate type for a five in a row event.
 */
namespace Plugin
{
	public delegate void FiveInRowEvent();
}
