/*
 * Sets the device up to draw planar YUV images, with an optional alpha plane. Begin picks a
 * default program variant from the texture in Texture1Sampler plus YUV flags, binds the U, V and A
 * planes and passes UVTexCoordScale to the program. End unbinds these and the program. Equals
 * treats effects with the same three planes as equal.
 */
namespace Evtero.Graphics
{
	public class YUVConversion : Effect, IYUVConversion
	{
		
		public YUVConversion (RenderSupport renderSupport)
			: base (renderSupport, typeof(IYUVConversion))
		{
			
		}
		
		
		#region IYUVConversion implementation
		public Texture2D U { get; set; } 
	
		public Texture2D V { get; set; }
		
		public Texture2D A { get; set; }
		#endregion
		
		public Vector2D UVTexCoordScale { get; set; }
		
		public override void Begin ()
		{
			ProgramDefines defines = 
				AbstractProgram.GetTextureDefines (Device.Textures [ProgramSamplers.Texture1Sampler]) | ProgramDefines.YuvTexturing;
				
			// The alpha flag is set only when an A plane exists, so the program without alpha
			// sampling is used otherwise.
			if (A != null)
				defines |= ProgramDefines.YuvAlpha;
				
			var program = GetProgram<IDefaultProgram> ((ulong)defines);
			Device.Program =  program;
			
			if (A != null)
				Device.Textures [ProgramSamplers.ASampler] = A;
			
			Device.Textures [ProgramSamplers.USampler] =  U;
			Device.Textures [ProgramSamplers.VSampler] = V;
			program.TexFixVector = UVTexCoordScale;
		}
		
		public override void End ()
		{
			Device.Textures [ProgramSamplers.USampler] = null;
			Device.Textures [ProgramSamplers.VSampler] = null;
			// The A slot is cleared even when Begin left it unset, so a plane bound earlier does
			// not stay bound.
			Device.Textures [ProgramSamplers.ASampler] = null;
			Device.Program = null;
			
		}
		
		public override bool Equals (Effect other)
		{
			var o = other as YUVConversion;
			return (o != null) && (U == o.U) && (V == o.V) && (A == o.A);
		}
	}
}
