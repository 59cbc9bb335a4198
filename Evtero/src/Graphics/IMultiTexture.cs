/*
 * Adds second, third and fourth textures, each paired with its own TextureFunction describing how
 * it combines with earlier textures.
 */
namespace Evtero.Graphics
{
	public interface IMultiTexture
	{
		TextureFunction SecondTextureFunction { get; set; }
		TextureFunction ThirdTextureFunction { get; set; }
		TextureFunction FourthTextureFunction { get; set; }

		Texture2D       SecondTexture { get; set; }
		Texture2D       ThirdTexture { get; set; }
		Texture2D       FourthTexture { get; set; }
	}
}
