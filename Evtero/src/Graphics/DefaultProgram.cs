namespace Evtero.Graphics
{
	/// <summary>
	/// Plain stand-in for the default sprite shader program: nothing is compiled or drawn; it keeps
	/// its uniform values.
	/// </summary>
	public class DefaultProgram : AbstractProgram, IDefaultProgram
	{
		public DefaultProgram(ProgramDefines defines)
			: base(defines)
		{
		}

		public Vector2D TexFixVector { get; set; }
	}
}
