namespace Evtero.Graphics
{
	/// <summary>
	/// Plain stand-in for a compiled shader program: no GPU exists here, so nothing is compiled;
	/// the program keeps the defines of its variant.
	/// </summary>
	public abstract class AbstractProgram
	{
		protected AbstractProgram(ProgramDefines defines)
		{
			Defines = defines;
		}

		public ProgramDefines Defines { get; private set; }

		/// <summary>
		/// The defines a texture bound to unit 0 asks for: none without a texture, alpha texturing
		/// for a one-channel texture.
		/// </summary>
		public static ProgramDefines GetTextureDefines(Texture2D texture)
		{
			if (texture == null)
			{
				return ProgramDefines.None;
			}
			return texture.Format == SurfaceFormat.Luminance
				? ProgramDefines.Texturing | ProgramDefines.AlphaTexture
				: ProgramDefines.Texturing;
		}
	}
}
