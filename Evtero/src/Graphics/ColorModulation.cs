/*
 * Selects, on Begin, the default program variant keyed by the bound texture, vertex colouring and
 * the define matching TextureFunction, and clears the program on End; two instances are equal when
 * their TextureFunction matches.
 */
namespace Evtero.Graphics
{
	/// <summary>
	/// Draws with the default program, combining the vertex colour and the texture by
	/// TextureFunction.
	/// </summary>
	public class ColorModulation : Effect, IColorModulation
	{
		public ColorModulation(RenderSupport renderSupport)
			: base(renderSupport, typeof(IColorModulation))
		{
			TextureFunction = TextureFunction.Modulate;
		}

		public TextureFunction TextureFunction { get; set; }

		public override void Begin()
		{
			// The flags are OR-ed into one key: a Luminance texture with Add gives Texturing,
			// AlphaTexture, Coloring and Add.
			ProgramDefines defines = AbstractProgram.GetTextureDefines(Device.Textures[ProgramSamplers.Texture1Sampler]) | ProgramDefines.Coloring | ToDefine(TextureFunction);
			Device.Program = GetProgram<IDefaultProgram>((ulong)defines);
		}

		public override void End()
		{
			Device.Program = null;
		}

		public override bool Equals(Effect other)
		{
			ColorModulation o = other as ColorModulation;
			return o != null && o.TextureFunction == TextureFunction;
		}

		private static ProgramDefines ToDefine(TextureFunction function)
		{
			switch (function)
			{
				case TextureFunction.Add:
					return ProgramDefines.Add;
				case TextureFunction.Blend:
					return ProgramDefines.Blend;
				case TextureFunction.Replace:
					return ProgramDefines.Replace;
				case TextureFunction.Modulate:
					return ProgramDefines.Modulate;
				// Any other value adds no function define.
				default:
					return ProgramDefines.None;
			}
		}
	}
}
