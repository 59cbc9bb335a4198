namespace Evtero.Graphics
{
	/// <summary>
	/// The blend states the engine draws with.
	/// </summary>
	public class BlendStatesManager
	{
		public readonly BlendState AlphaBlend = new BlendState(BlendFactor.One, BlendFactor.OneMinusSourceAlpha, true);

		public readonly BlendState NonPremultAlphaBlend = new BlendState(BlendFactor.SourceAlpha, BlendFactor.OneMinusSourceAlpha, true);

		public readonly BlendState DisabledWriteMaskNone = new BlendState(BlendFactor.One, BlendFactor.Zero, false);

		/// <summary>
		/// No blending: the source replaces what is drawn.
		/// </summary>
		public readonly BlendState Disabled = new BlendState(BlendFactor.One, BlendFactor.Zero, true);
	}
}
