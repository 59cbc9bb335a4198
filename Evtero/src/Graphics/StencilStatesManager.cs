namespace Evtero.Graphics
{
	/// <summary>
	/// The stencil states the engine draws with.
	/// </summary>
	public class StencilStatesManager
	{
		public readonly StencilState Disabled = new StencilState(false, CompareFunction.Always, 0, false);

		public readonly StencilState AlwaysReplaceRefOne = new StencilState(true, CompareFunction.Always, 1, true);

		public readonly StencilState NotEqualKeepRefOne = new StencilState(true, CompareFunction.NotEqual, 1, false);
	}
}
