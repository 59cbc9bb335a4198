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
	}
}
