namespace Evtero.Graphics
{
	/// <summary>
	/// Factors of the blend equation, as the particle format names them.
	/// </summary>
	public enum BlendFactor
	{
		Zero,
		One,
		SourceColor,
		OneMinusSourceColor,
		SourceAlpha,
		OneMinusSourceAlpha,
		DestinationAlpha,
		OneMinusDestinationAlpha,
		DestinationColor,
		OneMinusDestinationColor
	}
}
