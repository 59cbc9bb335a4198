namespace Evtero.Graphics
{
	/// <summary>
	/// The stencil test a draw passes (Function against Reference) and whether it writes Reference
	/// into the stencil plane.
	/// </summary>
	public class StencilState
	{
		public StencilState(bool enabled, CompareFunction function, int reference, bool replace)
		{
			Enabled = enabled;
			Function = function;
			Reference = reference;
			Replace = replace;
		}

		public bool Enabled { get; private set; }

		public CompareFunction Function { get; private set; }

		public int Reference { get; private set; }

		public bool Replace { get; private set; }
	}
}
