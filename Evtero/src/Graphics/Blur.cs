/*
 * Binds, on Begin, the default program variant for the texture at Texture1Sampler with vertex
 * colouring, and clears it on End; blurs with equal Radius count as equal.
 */
namespace Evtero.Graphics
{
	/// <summary>
	/// Blurs what it draws over Radius pixels.
	/// </summary>
	public class Blur : Effect
	{
		public Blur(RenderSupport renderSupport)
			: base(renderSupport)
		{
		}

		public int Radius { get; set; }

		public override void Begin()
		{
			// Bind the texture before Begin.
			ProgramDefines defines = AbstractProgram.GetTextureDefines(Device.Textures[ProgramSamplers.Texture1Sampler]) | ProgramDefines.Coloring;
			Device.Program = GetProgram<IDefaultProgram>((ulong)defines);
		}

		public override void End()
		{
			Device.Program = null;
		}

		public override bool Equals(Effect other)
		{
			Blur o = other as Blur;
			return o != null && o.Radius == Radius;
		}
	}
}
