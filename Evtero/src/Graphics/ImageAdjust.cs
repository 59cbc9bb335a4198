/*
 * Selects, on Begin, a default program variant whose defines name only the adjustments away from
 * neutral, and clears it on End; equal instances share all four values.
 */
namespace Evtero.Graphics
{
	/// <summary>
	/// Draws with the image-adjust program: brightness, contrast, saturation and hue.
	/// </summary>
	public class ImageAdjust : Effect, IBrightness, IContrast, ISaturation, IHue
	{
		public ImageAdjust(RenderSupport renderSupport)
			: base(renderSupport, typeof(IBrightness), typeof(IContrast), typeof(ISaturation), typeof(IHue))
		{
			// Contrast and saturation start at 1, and brightness and hue at 0, which are the
			// neutral values Begin skips.
			ContrastScale = 1f;
			SaturationScale = 1f;
		}

		public float BrightnessFactor { get; set; }

		public float ContrastScale { get; set; }

		public float SaturationScale { get; set; }

		public float HueAngle { get; set; }

		public override void Begin()
		{
			ProgramDefines defines = AbstractProgram.GetTextureDefines(Device.Textures[ProgramSamplers.Texture1Sampler]);
			// For example, ContrastScale 1.2 with the rest neutral adds only Contrast to the
			// texture defines.
			if (BrightnessFactor != 0f)
			{
				defines |= ProgramDefines.Brightness;
			}
			if (ContrastScale != 1f)
			{
				defines |= ProgramDefines.Contrast;
			}
			if (SaturationScale != 1f)
			{
				defines |= ProgramDefines.Saturation;
			}
			if (HueAngle != 0f)
			{
				defines |= ProgramDefines.Hue;
			}
			Device.Program = GetProgram<IDefaultProgram>((ulong)defines);
		}

		public override void End()
		{
			Device.Program = null;
		}

		public override bool Equals(Effect other)
		{
			ImageAdjust o = other as ImageAdjust;
			// Floats are compared exactly.
			return o != null && o.BrightnessFactor == BrightnessFactor && o.ContrastScale == ContrastScale
				&& o.SaturationScale == SaturationScale && o.HueAngle == HueAngle;
		}
	}
}
