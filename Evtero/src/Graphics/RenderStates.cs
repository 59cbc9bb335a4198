namespace Evtero.Graphics
{
	/// <summary>
	/// The states a batch is drawn with. SamplerState and RasterizerState are kept as given; this
	/// renderer sets neither.
	/// </summary>
	public class RenderStates
	{
		public RenderStates(Effect effect, BlendState blendState, object samplerState, object rasterizerState, StencilState stencilState)
		{
			Effect = effect;
			BlendState = blendState;
			SamplerState = samplerState;
			RasterizerState = rasterizerState;
			StencilState = stencilState;
		}

		public Effect Effect { get; private set; }

		public BlendState BlendState { get; private set; }

		public object SamplerState { get; private set; }

		public object RasterizerState { get; private set; }

		public StencilState StencilState { get; private set; }
	}
}
