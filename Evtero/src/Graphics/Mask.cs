namespace Evtero.Graphics
{
	/// <summary>
	/// Draws with the default program cut by the mask bound to ProgramSamplers.MaskSampler.
	/// </summary>
	public class Mask : Effect, IMask
	{
		public Mask(RenderSupport renderSupport)
			: base(renderSupport, typeof(IMask))
		{
		}

		public override void Begin()
		{
			ProgramDefines defines = AbstractProgram.GetTextureDefines(Device.Textures[ProgramSamplers.Texture1Sampler]) | ProgramDefines.Coloring | ProgramDefines.Mask;
			Device.Program = GetProgram<IDefaultProgram>((ulong)defines);
		}

		public override void End()
		{
			Device.Textures[ProgramSamplers.MaskSampler] = null;
			Device.Program = null;
		}
	}
}
