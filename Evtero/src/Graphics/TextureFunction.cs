/*
 * Ways a texture combines with earlier results: add, modulate, blend, replace or keep.
 */
namespace Evtero.Graphics
{
	public enum TextureFunction
	{
		Add,
		Modulate,
		Blend,
		Replace,
		Keep
	}
}
