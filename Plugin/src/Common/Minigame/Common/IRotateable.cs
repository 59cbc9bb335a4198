/*
 * Contract for anything whose float Angle can be both read and set.
 */
namespace Plugin.Common.Minigame.Common
{
	public interface IRotateable
	{
		float Angle { get; set; }
	}
}
